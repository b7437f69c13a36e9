/*
 * Lists tenants page by page for a UI list, and starts a maintenance process for one chosen
 * tenant.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.Maintenance
{
    public interface IMaintenanceApplicationService : IApplicationService
    {
        Task<PagedResultDto<TenantListDto>> GetTenantsForUIList(PagedSortedAndFilteredInputDto input);

        Task ExecuteMaintenanceProcessForTenant(MaintenanceProcessExecutionRequest input);
    }
}
