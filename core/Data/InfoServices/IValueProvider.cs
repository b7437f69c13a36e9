/*
 * A source of name-value options with a display name, fetched asynchronously.
 */
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Data.InfoServices
{
    public interface IValueProvider
    {
        string DisplayName { get; }

        Task<NameValue[]> GetOptionsAsync();
    }
}
