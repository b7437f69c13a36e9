/*
 * Looks up a stored payment by its Stripe session id.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripeGetPaymentInput
    {
        public string StripeSessionId { get; set; }
    }
}
