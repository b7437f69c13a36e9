/*
 * Session id and tenancy name used to read a payment's outcome.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripePaymentResultInput
    {
        public string SessionId { get; set; }

        public string TenancyName { get; set; }
    }
}
