using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Maintenance
{
    public static class MaintenanceProcessingHelper
    {
        private const string PeriodicMaintenanceType = "Periodic";

        /// <summary>
        /// Runs the maintenance of a tenant as the host does by hand: a history row and a queued
        /// maintenance job, with the given clean-up selection or the default one.
        /// </summary>
        public static async Task ExecuteMaintenanceProcessForTenantAsync(IIocManager iocManager, int tenantId, DbCleanUpSelectionCommand dbCleanUpSelectionCommand)
        {
            using var maintenanceAppService = iocManager.ResolveAsDisposable<IMaintenanceApplicationService>();
            await maintenanceAppService.Object.ExecuteMaintenanceProcessForTenant(new MaintenanceProcessExecutionRequest
            {
                TargetTenantId = tenantId,
                MaintenanceType = PeriodicMaintenanceType,
                DbCleanUpSelectionCommand = dbCleanUpSelectionCommand ?? new DbCleanUpSelectionCommand()
            });
        }

        public static string CreateCleanupDescription(IEnumerable<JobArg> additionalArgs)
        {
            return string.Join(", ", additionalArgs);
        }
    }
}
