/*
 * Stripe checkout service: creates a session and returns a string, confirms or looks up payments
 * by session, reports results, and hands out the publishable key synchronously.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.MultiTenancy.Payments.Dto;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    public interface IStripePaymentAppService : IApplicationService
    {
        Task ConfirmPayment(StripeConfirmPaymentInput input);

        StripeConfigurationDto GetConfiguration();

        Task<SubscriptionPaymentDto> GetPaymentAsync(StripeGetPaymentInput input);

        Task<string> CreatePaymentSession(StripeCreatePaymentSessionInput input);

        Task<StripePaymentResultOutput> GetPaymentResult(StripePaymentResultInput input);
    }
}
