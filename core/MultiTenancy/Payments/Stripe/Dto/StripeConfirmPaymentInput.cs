/*
 * Identifies the Stripe session whose payment should be confirmed.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripeConfirmPaymentInput
    {
        public string SessionId { get; set; }
    }
}
