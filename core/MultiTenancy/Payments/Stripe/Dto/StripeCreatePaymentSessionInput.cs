/*
 * Request for a Stripe session: current and target editions, tenant, payment type, billing period,
 * currency code and the total to charge.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripeCreatePaymentSessionInput
    {
        public int EditionId { get; set; }

        public int TenantId { get; set; }

        public int UpgradeEditionId { get; set; }

        public SubscriptionPaymentType SubscriptionPaymentType { get; set; }

        public SubscriptionPaymentPeriodType PaymentPeriodType { get; set; }

        public string Currency { get; set; }

        public decimal TotalAmount { get; set; }
    }
}
