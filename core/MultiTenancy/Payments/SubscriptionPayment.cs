using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Editions;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class SubscriptionPayment : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual Tenant Tenant { get; set; }

        public virtual int EditionId { get; set; }

        public virtual SubscribableEdition Edition { get; set; }

        /// <summary>
        /// The price of this payment; an earlier payment set off against an upgrade keeps its price in OrgAmount and owes 0.
        /// </summary>
        public virtual decimal Amount { get; set; }

        public virtual decimal? OrgAmount { get; set; }

        /// <summary>
        /// What a gateway has confirmed as received for this payment.
        /// </summary>
        public virtual decimal AmountPaid { get; set; }

        public decimal TotalAmountDue => Amount;

        public virtual SubscriptionPaymentStatus Status { get; set; }

        public virtual SubscriptionPaymentGatewayType Gateway { get; set; }

        public virtual SubscriptionPaymentPeriodType? PaymentPeriodType { get; set; }

        public virtual EditionPaymentType EditionPaymentType { get; set; }

        public virtual bool IsRecurring { get; set; }

        public virtual int UserCount { get; set; }

        public virtual string ExternalPaymentId { get; set; }

        public virtual DateTime? PaymentDate { get; set; }

        public virtual string InvoiceNo { get; set; }

        /// <summary>
        /// The buyer's company, address and tax number as JSON.
        /// </summary>
        public virtual string BuyerInfo { get; set; }

        public void SetAsCommiting()
        {
            Status = SubscriptionPaymentStatus.Commiting;
        }

        public void SetAsWaitingForApproval()
        {
            Status = SubscriptionPaymentStatus.WaitingForApproval;
        }

        public void SetAsFailed()
        {
            Status = SubscriptionPaymentStatus.Failed;
        }
    }
}
