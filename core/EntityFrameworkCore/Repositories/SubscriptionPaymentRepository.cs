/*
 * Queries a tenant's subscription payments and always takes the newest matching row by highest Id.
 * This gives its last completed payment, the length of its period, and the edition and period of a
 * paid upgrade.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public class SubscriptionPaymentRepository : ComplianceRepositoryBase<SubscriptionPayment, long>, ISubscriptionPaymentRepository
    {
        public SubscriptionPaymentRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// A null gateway or isRecurring drops that filter. With both null, the tenant's newest
        /// completed payment of any kind is returned, and none gives null.
        /// </summary>
        public async Task<SubscriptionPayment> GetLastCompletedPaymentOrDefaultAsync(int tenantId, SubscriptionPaymentGatewayType? gateway, bool? isRecurring)
        {
            return await GetAll()
                .Where(p => p.TenantId == tenantId && p.Status == SubscriptionPaymentStatus.Completed)
                .Where(p => gateway == null || p.Gateway == gateway)
                .Where(p => isRecurring == null || p.IsRecurring == isRecurring)
                .OrderByDescending(p => p.Id)
                .FirstOrDefaultAsync();
        }

        public async Task<TimeSpan> GetPaymentTimeSpanAsync(int tenantId)
        {
            var payment = await Latest(tenantId, SubscriptionPaymentStatus.Completed).FirstOrDefaultAsync();
            // The period type's numeric value is used as a month count, Monthly when unset.
            // AddMonths clamps to the end of the month, so the span varies with the start day. No
            // completed payment gives TimeSpan.Zero.
            return payment == null
                ? TimeSpan.Zero
                : payment.CreationTime.AddMonths((int)(payment.PaymentPeriodType ?? SubscriptionPaymentPeriodType.Monthly)) - payment.CreationTime;
        }

        public async Task<int?> GetWaitingUpgradePaymentEditionId(int tenantId)
        {
            // Takes the newest Paid payment whose type is Upgrade. The ?. turns "no such payment"
            // into a null edition id.
            return (await Latest(tenantId, SubscriptionPaymentStatus.Paid).FirstOrDefaultAsync(p => p.EditionPaymentType == EditionPaymentType.Upgrade))?.EditionId;
        }

        public async Task<int> GetWaitingUpgradePaymentEditionPeriod(int tenantId)
        {
            var payment = await Latest(tenantId, SubscriptionPaymentStatus.Paid).FirstOrDefaultAsync(p => p.EditionPaymentType == EditionPaymentType.Upgrade);
            // Returns 0 both when there is no such payment and when its period type is unset.
            return (int?)payment?.PaymentPeriodType ?? 0;
        }

        public Task<SubscribableEdition> GetEditionByIdAsync(int editionId)
        {
            // Reads straight from the context rather than through an edition repository. Returns
            // null when no edition has that id.
            return Context.SubscribableEditions.FirstOrDefaultAsync(e => e.Id == editionId);
        }

        private IQueryable<SubscriptionPayment> Latest(int tenantId, SubscriptionPaymentStatus status)
        {
            // The shared base query filters by tenant and status and orders newest first by Id,
            // which callers use as creation order.
            return GetAll()
                .Where(p => p.TenantId == tenantId && p.Status == status)
                .OrderByDescending(p => p.Id);
        }
    }
}
