/*
 * Sums paid or completed subscription payments of all tenants in a date range, per period, for the
 * host's income chart. The database does the filtering and the grouping runs in memory. Call it
 * inside a unit of work, since it changes a filter on the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq;
using Peltafen.Compliance.MultiTenancy.HostDashboard.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard
{
    public class DashboardRepository : IDashboardRepository, ITransientDependency
    {
        private readonly IRepository<SubscriptionPayment, long> _subscriptionPaymentRepository;
        private readonly IAsyncQueryableExecuter _asyncQueryableExecuter;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public DashboardRepository(
            IRepository<SubscriptionPayment, long> subscriptionPaymentRepository,
            IAsyncQueryableExecuter asyncQueryableExecuter,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _asyncQueryableExecuter = asyncQueryableExecuter;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public async Task<List<IncomeStastistic>> GetIncomeStatisticsData(DateTime startDate, DateTime endDate, ChartDateInterval dateInterval)
        {
            // Moves the end to midnight after endDate and uses it as an exclusive bound, so the
            // whole last day counts: an end of 15:00 on the 31st becomes 00:00 on the 1st.
            // startDate keeps its time of day.
            var end = endDate.Date.AddDays(1);
            List<SubscriptionPayment> payments;
            // Turns off MustHaveTenant until the block ends, so every tenant's payments are read.
            using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MustHaveTenant))
            {
                payments = await _asyncQueryableExecuter.ToListAsync(_subscriptionPaymentRepository.GetAll()
                    .Where(p => p.CreationTime >= startDate && p.CreationTime < end)
                    .Where(p => p.Status == SubscriptionPaymentStatus.Paid || p.Status == SubscriptionPaymentStatus.Completed));
            }

            // Monthly keys a payment to the first of its month and every other interval to its
            // calendar day: payments of 100 on the 3rd and 50 on the 20th give one monthly point
            // of 150. Periods without payments get no point, and no sort is applied.
            return payments
                .GroupBy(p => dateInterval == ChartDateInterval.Monthly
                    ? new DateTime(p.CreationTime.Year, p.CreationTime.Month, 1)
                    : p.CreationTime.Date)
                .Select(g => new IncomeStastistic { Date = g.Key, Amount = g.Sum(p => p.Amount) })
                .ToList();
        }
    }
}
