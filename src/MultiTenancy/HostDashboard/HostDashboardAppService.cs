/*
 * Serves the numbers and lists shown on the host dashboard. These are a tenant count, tenants
 * created in the past week, tenants whose subscriptions end soon, income statistics and edition
 * statistics. Every call requires the host-dashboard permission and is excluded from auditing.
 * Tenant queries go through the tenant repository, while income figures come from the income
 * statistics service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Authorization;
using Microsoft.EntityFrameworkCore;
using Abp.Runtime.Caching;
using Abp.Threading;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    [AbpAuthorize(AppPermissions.Pages_Administration_Host_Dashboard)]
    [DisableAuditing]
    public partial class HostDashboardAppService : ComplianceAppServiceBase, IHostDashboardAppService
    {
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;
        private readonly IRepository<Tenant> _tenantRepository;
        private readonly IIncomeStatisticsService _incomeStatisticsService;

        public HostDashboardAppService(ISubscriptionPaymentRepository subscriptionPaymentRepository, IRepository<Tenant> tenantRepository, IIncomeStatisticsService incomeStatisticsService)
        {
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _tenantRepository = tenantRepository;
            _incomeStatisticsService = incomeStatisticsService;
        }

        /// <summary>
        /// ActiveCourses is filled with the total number of tenant rows; the other three fields are
        /// set directly in the initializer.
        /// </summary>
        public async Task<TopStatsData> GetTopStatsData(GetTopStatsInput input)
        {
            return new TopStatsData
            {
                PublishedCourses = 1,
                ActiveCourses = await _tenantRepository.CountAsync(),
                TotalRegistrations = 0,
                RegisteredStudents = 0
            };
        }

        public async Task<GetRecentTenantsOutput> GetRecentTenantsData()
        {
            // Filtering, ordering and the 10-row limit run in the database query; only the
            // projection to RecentTenant happens in memory after ToListAsync.
            var maxRecentTenantsShownCount = 10;
            // The window is the last 7 days in UTC and is inclusive at its start. A tenant created
            // exactly 7 days before the call still qualifies.
            var creationDateStart = DateTime.UtcNow.AddDays(-7);
            return new GetRecentTenantsOutput
            {
                RecentTenants = (await _tenantRepository.GetAll()
                    .Where(t => t.CreationTime >= creationDateStart)
                    .OrderByDescending(t => t.CreationTime)
                    .Take(maxRecentTenantsShownCount)
                    .ToListAsync())
                    .Select(t => new RecentTenant()
                    {
                        Id = t.Id,
                        Name = t.Name,
                        CreationTime = t.CreationTime
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Selects tenants whose subscription ends between 3 and 7 days from now, both ends
        /// inclusive. Ordering and the 6-row limit are applied in memory after ToListAsync, so
        /// every matching tenant is loaded before trimming. Results are sorted by days left, then
        /// by name.
        /// </summary>
        public async Task<GetExpiringTenantsOutput> GetSubscriptionExpiringTenantsData()
        {
            var maxExpiringTenantsShownCount = 6;
            // Start and end bounds come from two separate DateTime.UtcNow reads. The window
            // therefore spans at least 4 days and differs only by the time between the calls.
            var subscriptionEndDateStartUtc = DateTime.UtcNow.AddDays(3);
            var subscriptionEndDateEndUtc = DateTime.UtcNow.AddDays(7);

            return new GetExpiringTenantsOutput
            {
                ExpiringTenants = (await _tenantRepository.GetAll()
                    .Where(t => t.SubscriptionEndDateUtc.HasValue &&
                                t.SubscriptionEndDateUtc.Value >= subscriptionEndDateStartUtc &&
                                t.SubscriptionEndDateUtc.Value <= subscriptionEndDateEndUtc)
                    .Select(t => new ExpiringTenant()
                    {
                        TenantId = t.Id,
                        TenantName = t.Name,
                        RemainingDayCount = Convert.ToInt32(t.SubscriptionEndDateUtc.HasValue
                            ? Math.Ceiling(
                                (t.SubscriptionEndDateUtc.Value - DateTime.UtcNow).TotalDays)
                            : 0)
                    })
                    .ToListAsync())
                    .OrderBy(t => t.RemainingDayCount)
                    .ThenBy(t => t.TenantName)
                    .Take(maxExpiringTenantsShownCount)
                    .ToList()
            };
        }

        /// <summary>
        /// Passes the requested date range and period through unchanged; grouping and totals are
        /// decided by the income statistics service.
        /// </summary>
        public async Task<GetIncomeStatisticsDataOutput> GetIncomeStatistics(GetIncomeStatisticsDataInput input)
        {
            return new GetIncomeStatisticsDataOutput
            {
                IncomeStatistics =
                    await _incomeStatisticsService.GetIncomeStatisticsData(input.StartDate, input.EndDate,
                        input.DashboardPeriod)
            };
        }

        /// <summary>
        /// Forwards the same three input values to GetEditionTenantStatisticsData and wraps its
        /// result in the output DTO.
        /// </summary>
        public async Task<GetEditionTenantStatisticsOutput> GetEditionTenantStatistics(GetEditionTenantStatisticsInput input)
        {
            return new GetEditionTenantStatisticsOutput
            {
                EditionStatistics =
                            await GetEditionTenantStatisticsData(input.StartDate, input.EndDate, input.DashboardPeriod)
            };
        }
    }
}
