/*
 * Host dashboard service: headline counts, recent and soon-expiring tenants, income per period and
 * tenants per edition. As an IApplicationService it is picked up by ABP's conventions; only
 * GetIncomeStatistics and GetEditionTenantStatistics take a date range.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public interface IHostDashboardAppService : IApplicationService
    {
        Task<TopStatsData> GetTopStatsData(GetTopStatsInput input);

        Task<GetRecentTenantsOutput> GetRecentTenantsData();

        Task<GetExpiringTenantsOutput> GetSubscriptionExpiringTenantsData();

        Task<GetIncomeStatisticsDataOutput> GetIncomeStatistics(GetIncomeStatisticsDataInput input);

        Task<GetEditionTenantStatisticsOutput> GetEditionTenantStatistics(GetEditionTenantStatisticsInput input);
    }
}
