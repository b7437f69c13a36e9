/*
 * Tests the host dashboard figures and the access rules of both dashboards. The first two tests
 * add tenants or payments next to the seeded tenant 1 and edition 1, then read each host
 * statistic. The income test asks for the same two weeks of income at three intervals and sums
 * paid payments per bucket. The last test switches login midway to show that each dashboard
 * refuses the other side's session.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Configuration;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.HostDashboard;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.Tenants.Dashboard;
using Peltafen.Compliance.Tenants.Dashboard.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class DashboardTests : ComplianceTestBase
    {
        [Fact]
        public async Task The_host_dashboard_counts_tenants_lists_recent_and_expiring_ones_and_editions()
        {
            LoginAsHostAdmin();
            UsingDbContext(c =>
            {
                // Vence, with edition 1 and five days left, is expected in the expiring list.
                // Pronto, one day left but no edition, is not.
                c.Tenants.Add(new Tenant("Vence", "Vence") { EditionId = 1, SubscriptionEndDateUtc = DateTime.UtcNow.AddDays(5) });
                c.Tenants.Add(new Tenant("Pronto", "Pronto") { SubscriptionEndDateUtc = DateTime.UtcNow.AddDays(1) });
                return c.SaveChanges();
            });
            var service = Resolve<IHostDashboardAppService>();

            var stats = await service.GetTopStatsData(new GetTopStatsInput());
            var recent = await service.GetRecentTenantsData();
            var expiring = await service.GetSubscriptionExpiringTenantsData();
            var editions = await service.GetEditionTenantStatistics(new GetEditionTenantStatisticsInput { StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today });

            // All three tenants count: the seeded one and the two added here.
            Assert.Equal(3, stats.ActiveCourses);
            Assert.Equal(3, recent.RecentTenants.Count);
            Assert.Equal(("Vence", 5), expiring.ExpiringTenants.Select(t => (t.TenantName, t.RemainingDayCount)).Single());
            // Edition 1 is "Standard" and has two tenants, the seeded one and Vence; Pronto has no
            // edition. The range from yesterday to today covers the tenants just created.
            Assert.Equal(("Standard", 2), editions.EditionStatistics.Select(e => (e.Label, e.Value)).Single());
        }

        [Fact]
        public async Task Income_is_summed_by_day_week_and_month_from_paid_payments()
        {
            LoginAsHostAdmin();
            UsingDbContext(c =>
            {
                // On day 3: 100 Paid and 50 Completed; on day 8: 5 Paid; on day 12: 20 Paid and
                // 999 NotPaid. Only Paid and Completed count, so the month sums to 100 + 50 + 5 +
                // 20 = 175.
                foreach (var (day, amount, status) in new[] { (3, 100m, SubscriptionPaymentStatus.Paid), (3, 50m, SubscriptionPaymentStatus.Completed), (8, 5m, SubscriptionPaymentStatus.Paid), (12, 20m, SubscriptionPaymentStatus.Paid), (12, 999m, SubscriptionPaymentStatus.NotPaid) })
                {
                    c.SubscriptionPayments.Add(new SubscriptionPayment { TenantId = 1, EditionId = 1, Amount = amount, Status = status, CreationTime = new DateTime(2025, 3, day, 15, 0, 0) });
                }

                return c.SaveChanges();
            });
            // Monday as first day of the week sets where the weekly buckets split.
            await Resolve<ISettingManager>().ChangeSettingForApplicationAsync(LocalizationSettingNames.FirstDayOfWeek, "Monday");
            var service = Resolve<IHostDashboardAppService>();

            var daily = await Income(service, ChartDateInterval.Daily);
            var weekly = await Income(service, ChartDateInterval.Weekly);
            var monthly = await Income(service, ChartDateInterval.Monthly);

            // One entry per day from the 1st to the 14th: index 2 is day 3 (150), index 11 is day
            // 12 (20), index 13 is day 14 with nothing.
            Assert.Equal(14, daily.Length);
            Assert.Equal((150m, 20m, 0m), (daily[2].Amount, daily[11].Amount, daily[13].Amount));
            // The 10th is a Monday, so the second bucket starts there and holds the 20. The first
            // bucket, dated the 1st, holds days 3 and 8: 150 + 5 = 155.
            Assert.Equal(new[] { (1, 155m), (10, 20m) }, weekly.Select(w => (w.Date.Day, w.Amount)));
            Assert.Equal(175m, Assert.Single(monthly).Amount);
        }

        [Fact]
        public async Task The_tenant_dashboard_answers_its_tenant_and_the_host_one_refuses_it()
        {
            var service = Resolve<ITenantDashboardAppService>();

            // Before LoginAsHostAdmin the session is the base class's default one, which the
            // tenant dashboard answers and the host dashboard refuses.
            Assert.IsType<GetTopStatsOutput>(service.GetTopStats());
            Assert.IsType<GetSalesSummaryOutput>(service.GetSalesSummary(new GetSalesSummaryInput()));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => Resolve<IHostDashboardAppService>().GetRecentTenantsData());
            LoginAsHostAdmin();
            Assert.Throws<AbpAuthorizationException>(() => service.GetGeneralStats());
        }

        /// <summary>
        /// Always asks for the same range, the 1st to the 14th of one month, so only the interval
        /// differs between calls.
        /// </summary>
        private static async Task<IncomeStastistic[]> Income(IHostDashboardAppService service, ChartDateInterval interval)
        {
            var input = new GetIncomeStatisticsDataInput { StartDate = new DateTime(2025, 3, 1), EndDate = new DateTime(2025, 3, 14), DashboardPeriod = interval };
            return (await service.GetIncomeStatistics(input)).IncomeStatistics.ToArray();
        }
    }
}
