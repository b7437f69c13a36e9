using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Castle.Core.Logging;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;


namespace Peltafen.Compliance.Auditing
{
    //This class handles counting up the amount of AuditLogs for certain Tenants
    //So that Admins can clean up any unwanted Audit Logs that are taking up a lot of space.

    [UnitOfWork]
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class SecurityAuditingStatsService : AuditingStatsService
    {
        public override string ServiceName => "SecurityAuditingStatsService";

        public override async Task<AuditingStats> GetStatsAsync(int? tenantId)
        {
            // Stays at -1 only if neither count runs.
            var auditLogsCount = -1;

            var dbContext = DbContextProvider.GetDbContext();


            // Switches the unit of work to the requested tenant for the duration of the count.
            using (UnitOfWorkManager.Current.SetTenantId(tenantId))
            {
                if (tenantId.HasValue)
                {
                    // IgnoreQueryFilters removes the tenant and soft-delete filters, so the
                    // explicit TenantId condition is what limits the count; a null tenantId counts
                    // host logs.
                    auditLogsCount =
                        await dbContext.AuditLogs.IgnoreQueryFilters().CountAsync(log => log.TenantId == tenantId);
                }
                else
                {
                    auditLogsCount = await dbContext.AuditLogs.IgnoreQueryFilters().CountAsync(log => log.TenantId == null);
                }
            }

            return new AuditingStats(ServiceName)
            {
                TotalRecordCounts = new Dictionary<string, long> { { "AuditLogs", auditLogsCount } }
            };
        }
    }
}
