using Stripe.Checkout;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    public static class SessionUtil
    {
        /// <summary>
        /// The metadata key under which a checkout session carries the id of the payment it was made for.
        /// </summary>
        public const string PaymentIdKey = "paymentId";

        public static long? GetPaymentId(Session session)
        {
            return session.Metadata != null && session.Metadata.TryGetValue(PaymentIdKey, out var value) && long.TryParse(value, out var paymentId)
                ? paymentId
                : null;
        }
    }
}
