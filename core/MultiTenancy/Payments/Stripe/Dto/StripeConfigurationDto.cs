/*
 * Stripe data handed to callers: only the publishable key.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripeConfigurationDto
    {
        public string PublishableKey { get; set; }
    }
}
