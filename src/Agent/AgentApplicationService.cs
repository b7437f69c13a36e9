/*
 * Lists the current tenant's task-status rows and flags a single task for cancellation through the
 * injected TaskStatusRepository. The listing turns off the MayHaveTenant filter and narrows to the
 * tenant by hand. Cancellation only sets CancellationRequested and saves; whatever reads that flag
 * acts on it.
 */
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

using Abp.Application.Services.Dto;
using Peltafen.Compliance.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Peltafen.Compliance.Agent
{
    [AbpAuthorize("Agent.Permissions")]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class AgentApplicationService
         : ComplianceAppServiceBase, IAgentApplicationService
    {
        private readonly TaskStatusRepository _taskStatusRepository;

        public AgentApplicationService(
            TaskStatusRepository taskStatusRepository
            )
        {
            _taskStatusRepository = taskStatusRepository;
        }

        [AbpAuthorize("Agent.Permissions.TaskLog.Viewer")]
        [HttpPost]
        public async Task<TaskStatusListOutput> GetTaskStatusForUIList(TaskStatusListInput input)
        {

            int tenantId = CurrentUnitOfWork?.GetTenantId() ?? AbpSession.GetTenantId();

            // With MayHaveTenant off, the explicit TenantId comparison is what keeps other
            // tenants' rows out. Count is a separate query over the same unpaged filter.
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.MayHaveTenant))
            {
                var filteredEntities = _taskStatusRepository.GetAll().Where(x => x.TenantId == tenantId);
                var resultCount = await filteredEntities.CountAsync();
                var result = new TaskStatusListOutput() { Count = resultCount, Items = await filteredEntities.ToListAsync() };
                return result;
            }



        }

        [HttpGet]
        public async Task RequestJobCancellation(EntityDto<string> input)
        {
            // GetAsync throws when no row has this string Id. Saving at once makes the flag
            // visible before the request ends.
            var taskStatus = await _taskStatusRepository.GetAsync(input.Id);
            taskStatus.CancellationRequested = true;
            await CurrentUnitOfWork.SaveChangesAsync();
        }
    }
}
