/*
 * Request to start a payment: target edition, directors count, billing period, edition payment
 * type, gateway, and buyer details taken from the accounting DTOs.
 */
using Peltafen.Compliance.MultiTenancy.Accounting.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class CreatePaymentDto
    {
        public int UpgradeEditionId { get; set; }

        public int DirectorsCount { get; set; }

        public SubscriptionPaymentPeriodType PeriodType { get; set; }

        public EditionPaymentType EditionPaymentType { get; set; }

        public SubscriptionPaymentGatewayType Gateway { get; set; }

        public BuyerInfo BuyerInfo { get; set; }
    }
}
