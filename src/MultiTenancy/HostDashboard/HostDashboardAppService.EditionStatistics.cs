/*
 * Builds the host dashboard's per-edition chart from the tenants created in a date range. Counting
 * is grouped in the database; edition display names are then loaded and joined in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public partial class HostDashboardAppService
    {
        public EditionManager EditionManager { get; set; }

        /// <summary>
        /// The tenants created from startDate to the end of endDate's day, counted by edition; the
        /// period does not change the counts.
        /// </summary>
        private async Task<List<TenantEdition>> GetEditionTenantStatisticsData(DateTime startDate, DateTime endDate, ChartDateInterval dateInterval)
        {
            // The end bound is the midnight after endDate. An endDate of some day at 14:00 gives
            // the next day's 00:00, so the whole last day is counted, while startDate is used
            // exactly as given.
            var end = endDate.Date.AddDays(1);
            var editionCounts = await _tenantRepository.GetAll()
                .Where(t => t.EditionId.HasValue && t.CreationTime >= startDate && t.CreationTime < end)
                .GroupBy(t => t.EditionId.Value)
                .Select(g => new { EditionId = g.Key, Count = g.Count() })
                .ToListAsync();
            var editionNames = await EditionManager.Editions.ToDictionaryAsync(e => e.Id, e => e.DisplayName);

            // An edition id that has no matching edition gets a null label, which the ordering
            // puts first. Tenants without an edition are left out entirely.
            return editionCounts
                .Select(c => new TenantEdition { Label = editionNames.GetValueOrDefault(c.EditionId), Value = c.Count })
                .OrderBy(e => e.Label)
                .ToList();
        }
    }
}
