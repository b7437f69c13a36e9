/*
 * Contract that returns income statistic entries between a start and an end date at the requested
 * chart date interval.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public interface IIncomeStatisticsService
    {
        Task<List<IncomeStastistic>> GetIncomeStatisticsData(DateTime startDate, DateTime endDate, ChartDateInterval dateInterval);
    }
}
