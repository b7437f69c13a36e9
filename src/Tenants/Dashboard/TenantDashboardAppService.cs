/*
 * Answers the tenant dashboard calls, each of which returns a newly constructed output object of
 * its type without reading data.
 */
using Abp.Auditing;
using Abp.Authorization;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Tenants.Dashboard.Dto;

namespace Peltafen.Compliance.Tenants.Dashboard
{
    /// <summary>
    /// Auditing is off for every method, and callers need the Pages.Tenant.Dashboard permission.
    /// </summary>
    [DisableAuditing]
    [AbpAuthorize("Pages.Tenant.Dashboard")]
    public class TenantDashboardAppService : ComplianceAppServiceBase, ITenantDashboardAppService
    {
        public GetMemberActivityOutput GetMemberActivity()
        {
            return new GetMemberActivityOutput();
        }

        /// <summary>
        /// The input argument is not read, so the output carries only the defaults its constructor
        /// sets.
        /// </summary>
        public GetDashboardDataOutput GetDashboardData(GetDashboardDataInput input)
        {
            return new GetDashboardDataOutput();
        }

        public GetTopStatsOutput GetTopStats()
        {
            return new GetTopStatsOutput();
        }

        public GetProfitShareOutput GetProfitShare()
        {
            return new GetProfitShareOutput();
        }

        public GetDailySalesOutput GetDailySales()
        {
            return new GetDailySalesOutput();
        }

        public GetSalesSummaryOutput GetSalesSummary(GetSalesSummaryInput input)
        {
            return new GetSalesSummaryOutput();
        }

        public GetRegionalStatsOutput GetRegionalStats()
        {
            return new GetRegionalStatsOutput();
        }

        public GetGeneralStatsOutput GetGeneralStats()
        {
            return new GetGeneralStatsOutput();
        }
    }
}
