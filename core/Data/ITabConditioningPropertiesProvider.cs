/*
 * Declares a provider of the dynamic-form properties available for an entity name.
 */
using System.Threading.Tasks;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.Data
{
    public interface ITabConditioningPropertiesProvider
    {
        Task<DynFormPropertyInfo[]> GetPropertiesAsync(string entityName);
    }
}
