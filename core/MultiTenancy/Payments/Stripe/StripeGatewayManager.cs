using Abp.Dependency;
using Stripe;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    /// <summary>
    /// Stripe.net's services made with new use its global client: this builds it from the secret key setting, over the Stripe
    /// HTTP client registered in the container when there is one (the billing stand-in), else over Stripe.net's own.
    /// </summary>
    public class StripeGatewayManager : ITransientDependency
    {
        public StripeGatewayManager(StripePaymentGatewayConfiguration configuration, IIocResolver iocResolver)
        {
            var httpClient = iocResolver.IsRegistered<IHttpClient>() ? iocResolver.Resolve<IHttpClient>() : null;
            StripeConfiguration.StripeClient = new StripeClient(configuration.SecretKey, httpClient: httpClient);
        }
    }
}
