/*
 * Outputs for two dashboard charts: a list of dated income sums, and a list of label and value
 * pairs counting tenants per edition.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class GetIncomeStatisticsDataOutput
    {
        public List<IncomeStastistic> IncomeStatistics { get; set; }
    }

    public class GetEditionTenantStatisticsOutput
    {
        public List<TenantEdition> EditionStatistics { get; set; }
    }

    /// <summary>
    /// The number of tenants of one edition.
    /// </summary>
    public class TenantEdition
    {
        public string Label { get; set; }

        public int Value { get; set; }
    }
}
