using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public interface IDashboardRepository
    {
        /// <summary>
        /// The income of the paid subscription payments from startDate to the end of endDate's day, one
        /// row a day that has any (Daily) or a month that has any, dated on its first day (Monthly).
        /// </summary>
        Task<List<IncomeStastistic>> GetIncomeStatisticsData(DateTime startDate, DateTime endDate, ChartDateInterval dateInterval);
    }
}
