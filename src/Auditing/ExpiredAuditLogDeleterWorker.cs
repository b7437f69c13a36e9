/*
 * A periodic background worker that deletes audit logs older than 90 days in batches through two
 * stored procedures, one for host data and one for tenant data. DoWork computes the cutoff, then
 * runs the host pass before the tenant pass. Each pass walks the active tenants whose
 * LastDataModified is before the cutoff and calls its procedure repeatedly, moving a start id
 * forward by the batch size.
 */
using System;
using System.Linq;
using Abp.Auditing;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Extensions;
using Abp.MultiTenancy;
using Abp.Runtime.Session;
using Abp.Threading;
using Abp.Threading.BackgroundWorkers;
using Castle.Core;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.Auditing
{
    //This class handles deleting the AuditLogs so that they don't grow too large

    public partial class ExpiredAuditLogDeleterWorker
        : PeriodicBackgroundWorkerBase, ISingletonDependency
    {
        /// <summary>
        /// Because this is the constant false, DoWork returns at once and deletes nothing.
        /// </summary>
        public const bool IsEnabled = false;

        protected override void DoWork()
        {
            if (!IsEnabled)
                return;

            // The cutoff is local midnight 90 days back: run at any hour on day D, it is midnight
            // at the start of D minus 90.
            var expireDate = DateTime.Now.Date.AddDays(-90);

            DeleteAuditLogsOnHostDatabase(expireDate);
            DeleteAuditLogsOnTenantDatabase(AbpSession.GetTenantId(), expireDate);
        }

        protected virtual void DeleteAuditLogsOnHostDatabase(DateTime expireDate)
        {
            const string storedProcedureName = "Delete_Expired_Audit_Logs";

            // Batch size passed to the procedure; each call moves the start id forward by this
            // amount.
            var deleteTake = 10000;

            int nextCount = 0;
            long deleteStartId = 0;

            do
            {
                if (_tenantManager.GetAllActiveList().Any())
                {
                    foreach (var tenant in _tenantManager.GetAllActiveList())
                    {
                        if (tenant.LastDataModified < expireDate)
                        {
                            do
                            {
                                // ExecuteSqlRawAsync turns {0} to {3} into parameters (start id,
                                // batch size twice, tenant id) and returns the affected-row count.
                                // The loop ends when that count is zero, and RunSync waits for the
                                // call to finish.
                                nextCount = AsyncHelper.RunSync(() => dbContextProvider.GetDbContext().Database.ExecuteSqlRawAsync(
                                    storedProcedureName + " {0}, {1}, {2}, {3}", deleteStartId, deleteTake, deleteTake, tenant.Id));

                                deleteStartId += deleteTake;
                            } while (nextCount > 0);
                        }
                    }
                }
            } while (nextCount > 0);
        }

        protected virtual void DeleteAuditLogsOnTenantDatabase(int tenantId, DateTime expireDate)
        {
            const string storedProcedureName = "Delete_Expired_Audit_Logs_Tenants";

            var deleteTake = 10000;

            int nextCount = 0;
            long deleteStartId = 0;

            do
            {
                if (_tenantManager.GetAllActiveList().Any())
                {
                    foreach (var tenant in _tenantManager.GetAllActiveList())
                    {
                        if (tenant.LastDataModified < expireDate)
                        {
                            do {
                                // The same call as the host pass, but with three parameters and no
                                // tenant id.
                                nextCount = AsyncHelper.RunSync(() => dbContextProvider.GetDbContext().Database.ExecuteSqlRawAsync(
                                    storedProcedureName + " {0}, {1}, {2}", deleteStartId, deleteTake, deleteTake));

                            deleteStartId += deleteTake;
                        } while (nextCount > 0);
                        }
                    }
                }
            } while (nextCount > 0);
        }
    }
}
