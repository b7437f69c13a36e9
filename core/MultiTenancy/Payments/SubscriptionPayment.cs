using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class SubscriptionPayment : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual int EditionId { get; set; }

        public virtual decimal Amount { get; set; }

        public virtual SubscriptionPaymentStatus Status { get; set; }

        public virtual SubscriptionPaymentGatewayType Gateway { get; set; }

        public virtual SubscriptionPaymentPeriodType? PaymentPeriodType { get; set; }

        public virtual bool IsRecurring { get; set; }

        public virtual int UserCount { get; set; }

        public virtual string InvoiceNo { get; set; }

        /// <summary>
        /// The buyer's company, address and tax number as JSON.
        /// </summary>
        public virtual string BuyerInfo { get; set; }
    }
}
