using System;
using Abp.Dependency;

namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal
{
    /// <summary>
    /// Points the PayPal clients at the API of the configured environment.
    /// </summary>
    public class PayPalGatewayManager : ITransientDependency
    {
        public PayPalGatewayManager(PayPalPaymentGatewayConfiguration configuration)
        {
            PayPalClient.ApiBase = new Uri(configuration.Environment == PayPalPaymentGatewayConfiguration.LiveEnvironment
                ? "https://api-m.paypal.com/"
                : "https://api-m.sandbox.paypal.com/");
        }
    }
}
