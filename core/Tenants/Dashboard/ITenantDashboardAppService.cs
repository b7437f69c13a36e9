/*
 * Synchronous dashboard calls, each returning one of the empty output types. Only GetDashboardData
 * and GetSalesSummary take an input, and that input is empty too.
 */
using Abp.Application.Services;
using Peltafen.Compliance.Tenants.Dashboard.Dto;

namespace Peltafen.Compliance.Tenants.Dashboard
{
    public interface ITenantDashboardAppService : IApplicationService
    {
        GetMemberActivityOutput GetMemberActivity();

        GetDashboardDataOutput GetDashboardData(GetDashboardDataInput input);

        GetTopStatsOutput GetTopStats();

        GetProfitShareOutput GetProfitShare();

        GetDailySalesOutput GetDailySales();

        GetSalesSummaryOutput GetSalesSummary(GetSalesSummaryInput input);

        GetRegionalStatsOutput GetRegionalStats();

        GetGeneralStatsOutput GetGeneralStats();
    }
}
