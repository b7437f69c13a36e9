/*
 * Host-side maintenance service that lists the tenants eligible for maintenance and starts a
 * manual run for one of them. A run is first written as an in-progress MaintenanceHistory row and
 * saved. Its id then travels with the tenant id, the cleanup selection and a chosen agent instance
 * to MaintenanceAsyncBackgroundJob through the background job queue. The request returns once the
 * job is queued, without waiting for the cleanup itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.MultiTenancy;
using Abp.Timing;
using Abp.UI;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Dto;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// Defines the <see cref="MaintenanceApplicationService" />
    /// </summary>
    [AbpAuthorize("Host.Maintenance")]
    [MultiTenancySide(MultiTenancySides.Host)]
    public partial class MaintenanceApplicationService : ComplianceAppServiceBase, IMaintenanceApplicationService
    {
        public MaintenanceApplicationService(IRepository<MaintenanceHistory, long> maintenanceHistoryRepository)
        {
            _maintenanceHistoryRepository = maintenanceHistoryRepository;
        }

        /// <summary>
        /// The GetTenantsForUIList
        /// </summary>
        /// <param name="input">The input<see cref="PagedSortedAndFilteredInputDto"/></param>
        /// <returns>The <see cref="Task{PagedResultDto{TenantListDto}}"/></returns>
        [HttpPost]
        public async Task<PagedResultDto<TenantListDto>> GetTenantsForUIList(PagedSortedAndFilteredInputDto input)
        {
            // With the MayHaveTenant filter disabled, the tenant query is not narrowed by the
            // caller's tenant context while the host reads across tenants.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                // Only tenants with an id above 1 and a non-null connection string other than the
                // literal "Compliance" qualify. The text filter is a substring match on Name or
                // TenancyName, applied only when Filter is not blank.
                var tenants = TenantManager.Tenants
                    .Where(t => t.Id > 1 && t.ConnectionString != null && t.ConnectionString != "Compliance").WhereIf(
                        !input.Filter.IsNullOrWhiteSpace(),
                        t => t.Name.Contains(input.Filter) || t.TenancyName.Contains(input.Filter));

                // The count is taken before sorting and paging, so the total covers every matching
                // tenant, not just the returned page.
                var tenantCount = await tenants.CountAsync();

                var tenantList = await tenants
                    .OrderBy(string.IsNullOrWhiteSpace(input.Sorting) ? "Name" : input.Sorting)
                    .PageBy(input)
                    .ToListAsync();

                return new PagedResultDto<TenantListDto>(tenantCount, ObjectMapper.Map<List<TenantListDto>>(tenantList));
            }
        }

        /// <summary>
        /// Manually executes maintenance process for given tenant.  Only host can run this method, by default.
        /// </summary>
        /// <param name="input">The input<see cref="MaintenanceProcessExecutionRequest"/></param>
        /// <returns>The <see cref="Task"/></returns>
        /// <exception cref="UserFriendlyException">Thrown when the Target tenant cannot be found by tenant id sent.
        /// </exception>
        [HttpPost]
        [AbpAuthorize("Host.Maintenance.DangerZone")]
        public async Task ExecuteMaintenanceProcessForTenant(MaintenanceProcessExecutionRequest input)
        {
            var targetTenant = await TenantManager.FindByIdAsync(input.TargetTenantId);

            // An unknown tenant id fails here, before any history row is written or any job is
            // queued.
            if (targetTenant == null)
            {
                throw new UserFriendlyException(L("EntityNotFoundById_2", input.TargetTenantId, typeof(Tenant).FullName));
            }

            // The history row starts as InProgress with the current clock time. Its Description
            // embeds the maintenance type and the cleanup selection's text form.
            var maintenanceHistoryId = await _maintenanceHistoryRepository.InsertAndGetIdAsync(new MaintenanceHistory()
            {
                StartDate = Clock.Now,
                TargetTenantId = targetTenant.Id,
                MaintenanceType = input.MaintenanceType,
                Description = $"{input.MaintenanceType} with databaseCleanUpSelectionCommand = {input.DbCleanUpSelectionCommand})",
                Status = MaintenanceStatus.InProgress,
            });

            // Saving here flushes the history insert, so the row is written before the job that
            // refers to it by HistoryId is queued.
            await CurrentUnitOfWork.SaveChangesAsync();

            var backgroundJobManager = IocResolver.Resolve<IBackgroundJobManager>();

            var agentInstanceToQueue = await _agentResource.FindMostSuitableComplianceAgentInstanceAsync();
            // Only the queuing is awaited. The job's own steps read the tenant, the history id and
            // the cleanup selection from these arguments later.
            await backgroundJobManager.EnqueueAsync<MaintenanceAsyncBackgroundJob, JobArgs>(new JobArgs()
            {
                AgentInstance = agentInstanceToQueue,
                DbCleanUpSelectionCommand = input.DbCleanUpSelectionCommand,
                HistoryId = maintenanceHistoryId,
                TargetTenantId = targetTenant.Id,
            });
        }
    }
}
