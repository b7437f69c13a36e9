/*
 * Payment outcome: an optional new expiry date and untyped extra data.
 */
using System;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto
{
    public class StripePaymentResultOutput
    {
        public DateTime? SubscriptionExpireDate { get; set; }

        public object AdditionalData { get; set; }
    }
}
