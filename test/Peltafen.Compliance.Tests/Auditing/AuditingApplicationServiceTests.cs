/*
 * Seeds audit logs for the current tenant and one with no tenant, then reads the named security
 * stats service as the tenant admin and as the host admin. It also checks the list of registered
 * service names and the result for an unknown name.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Auditing;
using Peltafen.Compliance.Auditing;
using Xunit;

namespace Peltafen.Compliance.Tests.Auditing
{
    public class AuditingApplicationServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task The_security_stats_service_counts_the_audit_logs_of_the_current_tenant()
        {
            UsingDbContext(context =>
            {
                // Two rows carry the session's tenant and the third has no tenant id, so the
                // tenant counts two rows and the host counts one.
                context.AuditLogs.AddRange(new AuditLog { TenantId = AbpSession.TenantId }, new AuditLog { TenantId = AbpSession.TenantId }, new AuditLog());
                return context.SaveChanges();
            });
            var service = Resolve<IAuditingApplicationService>();

            var tenantStats = await service.GetAuditingStats("SecurityAuditingStatsService");
            var names = await service.GetAuditingStatsServiceNames();
            LoginAsHostAdmin();
            var hostStats = await service.GetAuditingStats("SecurityAuditingStatsService");
            // An unregistered name returns a result whose TotalRecordCounts is null rather than
            // throwing.
            var unknown = await service.GetAuditingStats("Unknown");

            Assert.Equal(new[] { "SecurityAuditingStatsService" }, names.AuditingStatsServices.Select(s => s.ServiceName));
            Assert.Equal(("Audit logs", 2L), (tenantStats.Title, tenantStats.TotalRecordCounts["AuditLogs"]));
            Assert.Equal(1L, hostStats.TotalRecordCounts["AuditLogs"]);
            Assert.Null(unknown.TotalRecordCounts);
        }
    }
}
