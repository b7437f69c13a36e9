/*
 * Date range and interval for a dashboard chart; the edition statistics input inherits them
 * unchanged and adds no members.
 */
using System;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class GetIncomeStatisticsDataInput
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public ChartDateInterval DashboardPeriod { get; set; }
    }

    public class GetEditionTenantStatisticsInput : GetIncomeStatisticsDataInput
    {
    }
}
