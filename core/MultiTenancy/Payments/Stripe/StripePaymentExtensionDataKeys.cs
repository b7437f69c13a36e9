/*
 * Key constants for storing a Stripe session id, subscription id and payment method.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    public static class StripePaymentExtensionDataKeys
    {
        public const string SessionId = "SessionId";
        public const string SubscriptionId = "SubscriptionId";
        public const string StripePaymentMethod = "StripePaymentMethod";
    }
}
