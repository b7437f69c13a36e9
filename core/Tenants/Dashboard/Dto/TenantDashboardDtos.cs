/*
 * Empty input and output types for the tenant dashboard service. They carry no members, so every
 * call sends and returns objects with no data.
 */
namespace Peltafen.Compliance.Tenants.Dashboard.Dto
{
    public class GetMemberActivityOutput
    {
    }

    public class GetDashboardDataInput
    {
    }

    public class GetDashboardDataOutput
    {
    }

    public class GetTopStatsOutput
    {
    }

    public class GetProfitShareOutput
    {
    }

    public class GetDailySalesOutput
    {
    }

    public class GetSalesSummaryInput
    {
    }

    public class GetSalesSummaryOutput
    {
    }

    public class GetRegionalStatsOutput
    {
    }

    public class GetGeneralStatsOutput
    {
    }
}
