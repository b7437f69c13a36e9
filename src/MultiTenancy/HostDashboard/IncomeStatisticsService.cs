using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public partial class IncomeStatisticsService : ComplianceDomainServiceBase, IIncomeStatisticsService
    {
        /// <summary>
        /// Returns null for any interval other than Daily, Weekly or Monthly, so callers must
        /// handle a null list rather than an empty one.
        /// </summary>
        public async Task<List<IncomeStastistic>> GetIncomeStatisticsData(DateTime startDate, DateTime endDate, ChartDateInterval dateInterval)
        {
            switch (dateInterval)
            {
                case ChartDateInterval.Daily:
                    return await GetDailyIncomeStatisticsData(startDate, endDate);
                case ChartDateInterval.Weekly:
                    return await GetWeeklyIncomeStatisticsData(startDate, endDate);
                case ChartDateInterval.Monthly:
                    return await GetMonthlyIncomeStatisticsData(startDate, endDate);
            }

            return null;
        }

        private async Task<List<IncomeStastistic>> GetDailyIncomeStatisticsData(DateTime startDate, DateTime endDate)
        {
            var incomeStastistics = await _dashboardRepository.GetIncomeStatisticsData(startDate, endDate, ChartDateInterval.Daily);

            //We need to insert empty records if there is no data for some days.
            var currentDay = startDate;

            // Pads the range day by day, endDate inclusive, matching on calendar date only.
            // Example: 1–3 March with a row only on 2 March gives three records, with 0 for the
            // 1st and 3rd.
            while (currentDay <= endDate)
            {
                //Check if there is a record for this day
                if (incomeStastistics.All(d => d.Date.Date != currentDay.Date))
                {
                    incomeStastistics.Add(new IncomeStastistic
                    {
                        Date = currentDay,
                        Amount = 0
                    });
                }

                currentDay = currentDay.AddDays(1);
            }

            //Order by startDate
            incomeStastistics = incomeStastistics.OrderBy(s => s.Date).ToList();

            return incomeStastistics;
        }

        private async Task<List<IncomeStastistic>> GetWeeklyIncomeStatisticsData(DateTime startDate, DateTime endDate)
        {
            // Reads daily rows and totals them here, so week boundaries follow the FirstDayOfWeek
            // setting.
            var incomeStastistics = await _dashboardRepository.GetIncomeStatisticsData(startDate, endDate, ChartDateInterval.Daily);
            var weeklyStastistics = new List<IncomeStastistic>();

            var firstDayOfWeek = DayOfWeek.Monday;

            // Any value other than "Monday" makes weeks start on Sunday.
            if (SettingManager.GetSettingValue(LocalizationSettingNames.FirstDayOfWeek) != "Monday")
            {
                firstDayOfWeek = DayOfWeek.Sunday;
            }

            //We need to insert empty records if there is no data for some weeks.
            var isFirstWeek = true;
            var weekStart = startDate;

            while (weekStart <= endDate)
            {
                // The first bucket starts on startDate itself; every later start is moved forward
                // to the configured first weekday.
                if (!isFirstWeek)
                {
                    while (weekStart.DayOfWeek != firstDayOfWeek)
                    {
                        weekStart = weekStart.AddDays(1);
                    }
                }

                // Window from weekStart to the next week's start, end exclusive: seven days, or up to
                // the first weekday after them for a first bucket that starts mid-week; a week with no
                // rows still gets a record with amount 0.
                var weekEnd = weekStart.AddDays(7 + ((int)firstDayOfWeek - (int)weekStart.DayOfWeek + 7) % 7);
                var weeklyAmount = incomeStastistics.Where(d => d.Date >= weekStart && d.Date < weekEnd).Sum(s => s.Amount);

                weeklyStastistics.Add(new IncomeStastistic
                {
                    Date = weekStart,
                    Amount = weeklyAmount
                });

                weekStart = weekStart.AddDays(7);
                isFirstWeek = false;
            }

            //Order by startDate
            weeklyStastistics = weeklyStastistics.OrderBy(s => s.Date).ToList();

            return weeklyStastistics;
        }

        private async Task<List<IncomeStastistic>> GetMonthlyIncomeStatisticsData(DateTime startDate, DateTime endDate)
        {
            // Monthly rows are padded per month, each month by its first day as the rows are.
            var incomeStastistics = await _dashboardRepository.GetIncomeStatisticsData(startDate, endDate, ChartDateInterval.Monthly);

            var currentDay = new DateTime(startDate.Year, startDate.Month, 1);

            while (currentDay <= endDate)
            {
                //Check if there is a record for this month
                if (incomeStastistics.All(d => d.Date.Date != currentDay.Date))
                {
                    incomeStastistics.Add(new IncomeStastistic
                    {
                        Date = currentDay,
                        Amount = 0
                    });
                }

                currentDay = currentDay.AddMonths(1);
            }

            //Order by startDate
            incomeStastistics = incomeStastistics.OrderBy(s => s.Date).ToList();

            return incomeStastistics;
        }
    }
}
