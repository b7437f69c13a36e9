/*
 * Drives Stripe Checkout payments for tenant subscriptions. CreatePaymentSession records an unpaid
 * subscription payment, builds session options and creates the Stripe session. It builds a
 * plan-based session for automatic recurring payments and a one-off session otherwise, then stores
 * the session id and payment method as extension data. ConfirmPayment later reads the session
 * back, requires the payment to still be unpaid and marks it completed with the session id as
 * ExternalPaymentId. It also records the subscription and session ids and moves the tenant to the
 * new edition. GetPaymentResult finds that completed payment by session id, falling back to a
 * cached redirect uid keyed by tenancy name.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.UI;
using Stripe;
using Stripe.Checkout;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.Editions.Dto;
using Abp.Runtime.Validation;
using Peltafen.Compliance.MultiTenancy.Payments.Dto;
using Abp.Application.Features;
using System.Linq;
using Peltafen.Compliance.Security.Recaptcha;
using Peltafen.Compliance.Url;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public partial class StripePaymentAppService : ComplianceAppServiceBase, IStripePaymentAppService
    {
        private readonly StripeGatewayManager _stripeGatewayManager;
        private readonly StripePaymentGatewayConfiguration _stripePaymentGatewayConfiguration;
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;
        /// <summary>
        /// Stores key/value rows attached to a payment, such as the Stripe session id, subscription
        /// id and payment method type.
        /// </summary>
        private readonly ISubscriptionPaymentExtensionDataRepository _subscriptionPaymentExtensionDataRepository;
        private readonly IPaymentAppService _paymentAppService;

        public StripePaymentAppService(StripeGatewayManager stripeGatewayManager, StripePaymentGatewayConfiguration stripePaymentGatewayConfiguration, ISubscriptionPaymentRepository subscriptionPaymentRepository, ISubscriptionPaymentExtensionDataRepository subscriptionPaymentExtensionDataRepository, IPaymentAppService paymentAppService)
        {
            _stripeGatewayManager = stripeGatewayManager;
            _stripePaymentGatewayConfiguration = stripePaymentGatewayConfiguration;
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _subscriptionPaymentExtensionDataRepository = subscriptionPaymentExtensionDataRepository;
            _paymentAppService = paymentAppService;
        }

        /// <summary>
        /// Excluded from the generated remote API, so only server-side code can invoke
        /// confirmation.
        /// </summary>
        [RemoteService(false)]
        public async Task ConfirmPayment(StripeConfirmPaymentInput input)
        {
            var sessionService = new SessionService();
            var session = await sessionService.GetAsync(input.SessionId);

            // The payment id is carried on the Stripe session. If the session has none,
            // paymentId.Value throws InvalidOperationException before anything is changed.
            var paymentId = SessionUtil.GetPaymentId(session);

            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(paymentId.Value);

            // Makes confirmation one-shot. Once the status is set to Completed below, a repeat
            // call for the same session throws here.
            if (subscriptionPayment.Status != SubscriptionPaymentStatus.NotPaid)
            {
                throw new ApplicationException("This session is completed before!");
            }

            // Loads the navigation properties explicitly; GetNewEditionIdOrThrow below reads
            // subscriptionPayment.Edition.
            await _subscriptionPaymentRepository.EnsurePropertyLoadedAsync(subscriptionPayment, x => x.Tenant);
            await _subscriptionPaymentRepository.EnsurePropertyLoadedAsync(subscriptionPayment, x => x.Edition);

            // Returns the subscription id that is stored under the SubscriptionId key below. It
            // runs before the status changes, so a throw here leaves the payment NotPaid.
            var subscriptionId = await HandleBySessionStatusAsync(session.PaymentStatus, subscriptionPayment);

            subscriptionPayment.Status = SubscriptionPaymentStatus.Completed;
            // The session id is written as ExternalPaymentId, which is the value GetPaymentResult
            // matches on.
            subscriptionPayment.ExternalPaymentId = session.Id;
            subscriptionPayment.PaymentDate = DateTime.UtcNow;

            // Resolved before any extension rows are inserted or the payment is updated. A throw
            // here stops the method with nothing persisted by it.
            var newEditionId = subscriptionPayment.Edition.GetNewEditionIdOrThrow(subscriptionPayment.EditionPaymentType);

            // Extension rows are written only for Stripe-gateway payments and are tagged with the
            // payment's TenantId.
            if (subscriptionPayment.Gateway == SubscriptionPaymentGatewayType.Stripe)
            {
                await _subscriptionPaymentExtensionDataRepository.InsertAsync(new SubscriptionPaymentExtensionData
                {
                    SubscriptionPaymentId = subscriptionPayment.Id,
                    Key = StripePaymentExtensionDataKeys.SubscriptionId,
                    Value = subscriptionId,
                    TenantId = subscriptionPayment.TenantId
                });

                await _subscriptionPaymentExtensionDataRepository.InsertAsync(new SubscriptionPaymentExtensionData
                {
                    SubscriptionPaymentId = subscriptionPayment.Id,
                    Key = StripePaymentExtensionDataKeys.SessionId,
                    Value = input.SessionId,
                    TenantId = subscriptionPayment.TenantId
                });
            }
            
            // The payment is saved before the tenant's edition is changed to the resolved edition.
            await _subscriptionPaymentRepository.UpdateAsync(subscriptionPayment);

            await UpdateTenantEditionAsync(subscriptionPayment.TenantId, newEditionId);
        }

        /// <summary>
        /// Exposes only the publishable key, the part of the Stripe configuration a browser needs.
        /// </summary>
        public StripeConfigurationDto GetConfiguration()
        {
            return new StripeConfigurationDto
            {
                PublishableKey = _stripePaymentGatewayConfiguration.PublishableKey
            };
        }

        /// <summary>
        /// Maps a Stripe session id to a local payment id through GetValidPaymentIdOrThrow, then
        /// returns the stored payment as a DTO.
        /// </summary>
        public async Task<SubscriptionPaymentDto> GetPaymentAsync(StripeGetPaymentInput input)
        {
            var validPaymentId = await GetValidPaymentIdOrThrow(input.StripeSessionId);

            var subscriptionPayment = await _subscriptionPaymentRepository.GetAsync(validPaymentId);

            return ObjectMapper.Map<SubscriptionPaymentDto>(subscriptionPayment);
        }

        public async Task<string> CreatePaymentSession(StripeCreatePaymentSessionInput input)
        {
            // The cast requires the edition to be a SubscribableEdition; any other edition type
            // throws InvalidCastException.
            var edition = (SubscribableEdition)await _editionManager.GetByIdAsync(input.EditionId);
            var tenant = await TenantManager.GetByIdAsync(input.TenantId);

            // The local payment is created first so its id can be embedded in the session options
            // and linked to the session afterwards.
            var subscriptionPayment = await CreateSubscriptionPaymentAsync(edition, input, SubscriptionPaymentGatewayType.Stripe);

            SessionCreateOptions sessionCreateOptions;
            // Automatic recurring payments use a Stripe plan keyed by tenant, edition and payment
            // period, checked or created for the given currency and amount. Every other payment
            // type gets a one-off session built from the input.
            if (input.SubscriptionPaymentType == SubscriptionPaymentType.RecurringAutomatic)
            {
                var stripePlanCreationResult = await stripePlanExists(GetPlanId(tenant.Id, input.EditionId, input.PaymentPeriodType), input.Currency, input.TotalAmount);

                sessionCreateOptions = CreateNewSession(
                    input.UpgradeEditionId,
                    subscriptionPayment.Id,
                    stripePlanCreationResult);
            }
            else
            {
                sessionCreateOptions = CreateNewSession(
                    input: input, 
                    subscriptionPaymentId: subscriptionPayment.Id
                );
            }

            var session = await new SessionService().CreateAsync(sessionCreateOptions);

            // Links the local payment to the Stripe session id for later lookups.
            await _subscriptionPaymentExtensionDataRepository.InsertAsync(new SubscriptionPaymentExtensionData
            {
                SubscriptionPaymentId = subscriptionPayment.Id,
                Key = StripePaymentExtensionDataKeys.SessionId,
                Value = session.Id
            });

            // Records only the first allowed payment method type, so the options must list at
            // least one or indexing throws.
            await _subscriptionPaymentExtensionDataRepository.InsertAsync(new SubscriptionPaymentExtensionData
            {
                SubscriptionPaymentId = subscriptionPayment.Id,
                Key = StripePaymentExtensionDataKeys.StripePaymentMethod,
                Value = sessionCreateOptions.AllowedPaymentMethodTypes[0].ToString()
            });

            // The caller uses this id to open the Stripe checkout.
            return session.Id;
        }

        public async Task<StripePaymentResultOutput> GetPaymentResult(StripePaymentResultInput input)
        {
            await NormalizeAsync(input);

            // This matches the payment by ExternalPaymentId against the session id, which ConfirmPayment
            // stores there. Without a match the redirect-uid path below is the fallback.
            var subscriptionPayment = await _subscriptionPaymentRepository.FirstOrDefaultAsync(x =>
              x.Gateway == SubscriptionPaymentGatewayType.Stripe &&
              x.ExternalPaymentId == input.SessionId
            );

            // Returned as-is when no payment can be matched, so every field stays at its default.
            var output = new StripePaymentResultOutput();

            if (subscriptionPayment == null)
            {
                // Fallback path: the tenancy name gives a cached redirect uid, whose first Stripe
                // entry supplies the external id to match.
                string redirectUid = await _cacheManager.GetRedirectUid(input.TenancyName);
                var stripeData = (await GetStripeSessionIdForRedirectionUidAsync(redirectUid)).FirstOrDefault();

                subscriptionPayment = await _subscriptionPaymentRepository.FirstOrDefaultAsync(x =>
                  x.Gateway == SubscriptionPaymentGatewayType.Stripe &&
                  x.ExternalPaymentId == stripeData.ExternalId
                );

                if (subscriptionPayment == null)
                {
                    return output;
                }
            }

            // Switches the unit of work to the payment's tenant so tenant-filtered data for that
            // tenant can be read. The previous tenant is restored when the block is disposed.
            using (CurrentUnitOfWork.SetTenantId(subscriptionPayment.TenantId))
            {
                var tenant = await TenantManager.GetByIdAsync(subscriptionPayment.TenantId);
                // Reflects the tenant's subscription end as stored at the time of the call, which
                // includes any change made by ConfirmPayment.
                output.SubscriptionExpireDate = tenant.SubscriptionEndDateUtc;

                // Returns the payment's extension data, such as the session id and payment method,
                // as a single object.
                output.AdditionalData = await GetExtensionDataAsObject(subscriptionPayment.Id);
            }

            return output;
        }
    }
}
