/*
 * Input for GetPaymentInfo: target edition, extra work users, optional directors count, billing
 * period and edition payment type.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class PaymentInfoInput
    {
        public int UpgradeEditionId { get; set; }

        public int AdditionalWorkUserCount { get; set; }

        public int? DirectorsCount { get; set; }

        public SubscriptionPaymentPeriodType PeriodType { get; set; }

        public EditionPaymentType EditionPaymentType { get; set; }
    }
}
