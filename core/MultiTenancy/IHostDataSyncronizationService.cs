using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.MultiTenancy
{
    /// <summary>
    /// Brings the host's reference data into the tenants' databases; the host runs them at start in ascending Order.
    /// </summary>
    public interface IHostDataSyncronizationService : ITransientDependency
    {
        int Order { get; }

        Task SyncronizeAcrossDatabasesAsync();
    }
}
