/*
 * One gateway's state as PaymentGatewayStore reports it: type, active flag, recurring support and
 * test mode.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class PaymentGatewayModel
    {
        public SubscriptionPaymentGatewayType GatewayType { get; set; }

        public bool IsActive { get; set; }

        public bool SupportsRecurringPayments { get; set; }

        public bool TestMode { get; set; }
    }
}
