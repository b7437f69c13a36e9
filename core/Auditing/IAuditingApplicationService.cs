/*
 * Contract for auditing statistics: first the services to show, then the stats of one service
 * chosen by name.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Auditing.Dto;

namespace Peltafen.Compliance.Auditing
{
    public interface IAuditingApplicationService : IApplicationService
    {
        Task<AuditingHubDto> GetAuditingStatsServiceNames();

        Task<AuditingStats> GetAuditingStats(string serviceName);
    }
}
