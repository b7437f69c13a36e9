using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.MultiTenancy
{
    /// <summary>
    /// Fills a tenant created from a template with what the template tenant holds; run in ascending Order.
    /// </summary>
    public interface ITenantInitializer : ITransientDependency
    {
        int Order { get; }

        Task InitializeTenantAsync(int fromTenantId, int toTenantId);
    }
}
