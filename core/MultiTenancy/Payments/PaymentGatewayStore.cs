/*
 * Lists Stripe and PayPal, in that order, with flags read from their configuration objects.
 * Inactive gateways are included too, marked by IsActive, and each call builds a new array from
 * the current settings.
 */
using System.Collections.Generic;
using Abp.Dependency;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public class PaymentGatewayStore : IPaymentGatewayStore, ITransientDependency
    {
        private readonly StripePaymentGatewayConfiguration _stripeConfiguration;
        private readonly PayPalPaymentGatewayConfiguration _payPalConfiguration;

        public PaymentGatewayStore(StripePaymentGatewayConfiguration stripeConfiguration, PayPalPaymentGatewayConfiguration payPalConfiguration)
        {
            _stripeConfiguration = stripeConfiguration;
            _payPalConfiguration = payPalConfiguration;
        }

        public IEnumerable<PaymentGatewayModel> GetAll()
        {
            // PayPal counts as test mode for any environment other than exactly "live", so the
            // default "sandbox" reports TestMode true.
            return new[]
            {
                new PaymentGatewayModel
                {
                    // Recurring support is fixed here, true for Stripe and false for PayPal, while
                    // the active and test flags come from settings.
                    GatewayType = SubscriptionPaymentGatewayType.Stripe,
                    IsActive = _stripeConfiguration.IsActive,
                    SupportsRecurringPayments = true,
                    TestMode = _stripeConfiguration.IsTestMode
                },
                new PaymentGatewayModel
                {
                    GatewayType = SubscriptionPaymentGatewayType.PayPal,
                    IsActive = _payPalConfiguration.IsActive,
                    SupportsRecurringPayments = false,
                    TestMode = _payPalConfiguration.Environment != PayPalPaymentGatewayConfiguration.LiveEnvironment
                }
            };
        }
    }
}
