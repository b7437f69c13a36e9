using System;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.Editions
{
    public static class SubscribableEditionExtensions
    {
        /// <summary>
        /// The edition a tenant has once a payment of this type for the edition is done: the edition itself, for each type a
        /// payment can have.
        /// </summary>
        public static int GetNewEditionIdOrThrow(this SubscribableEdition edition, EditionPaymentType paymentType)
        {
            switch (paymentType)
            {
                case EditionPaymentType.NewRegistration:
                case EditionPaymentType.BuyNow:
                case EditionPaymentType.Upgrade:
                case EditionPaymentType.Extend:
                    return edition.Id;
                default:
                    throw new ArgumentOutOfRangeException(nameof(paymentType), paymentType, null);
            }
        }
    }
}
