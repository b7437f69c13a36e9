using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Auditing
{
    /// <summary>
    /// A provider of record counts for the auditing pages; each implementation is registered under this interface.
    /// </summary>
    public interface IAuditingStatsService : ITransientDependency
    {
        string ServiceName { get; }

        int Order { get; }

        Task<AuditingStats> GetStatsAsync(int? tenantId);
    }
}
