using System;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.MultiTenancy;
using Abp.Threading.BackgroundWorkers;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// Instead of changing hard-coded maintenance background job structure, you can extend it.
    /// </summary>
    public partial class ComplianceMaintenanceWorker<TTenant, TUser> : PeriodicBackgroundWorkerBase
        where TTenant : AbpTenant<TUser>
        where TUser : AbpUserBase
    {
        /// <summary>
        /// Tenants are processed one at a time, blocking on each. Any exception ends this period's
        /// run for the remaining tenants and is only logged, so the worker keeps its schedule.
        /// </summary>
        protected override void DoWork()        // Every maintenance period
        {
            try
            {
                using (UseHostAdmin())
                using (var uow = UnitOfWorkManager.Begin())
                using (var maintenanceAppService = LocalIocManager.ResolveAsDisposable<IMaintenanceApplicationService>())
                {
                    // Same tenant selection as the host list, with default sorting, all on one page.
                    var tenantsForMaintenance = maintenanceAppService.Object.GetTenantsForUIList(new PagedSortedAndFilteredInputDto { MaxResultCount = int.MaxValue }).Result;

                    foreach (var targetTenant in tenantsForMaintenance.Items)
                    {
                        MaintenanceProcessingHelper.ExecuteMaintenanceProcessForTenantAsync(LocalIocManager, targetTenant.Id, null).Wait();
                    }

                    uow.Complete();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("ERROR Maintenance.", exception);
                Logger.Error($"ERROR Maintenance. CallStack : {exception.StackTrace}");
            }
        }
    }
}
