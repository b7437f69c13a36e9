/*
 * Handles the Stripe checkout side of subscription payments. A payment row is created first; its
 * id goes into session metadata and is cached as the tenancy's redirect uid. The Stripe session id
 * is looked up among the payment's extension data, so a returning session id or redirect uid leads
 * back to the payment. One-off payments price the amount inline, while recurring ones use a
 * monthly plan per tenant, edition and period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Runtime.Caching;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto;
using Stripe;
using Stripe.Checkout;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public partial class StripePaymentAppService
    {
        public EditionManager EditionManager { get; set; }

        public ICacheManager CacheManager { get; set; }

        /// <summary>
        /// Private aliases read the injected properties on each use, so they are null until
        /// injection has happened.
        /// </summary>
        private EditionManager _editionManager => EditionManager;

        private ICacheManager _cacheManager => CacheManager;

        /// <summary>
        /// Only a paid session goes on: what Stripe received for it is recorded as paid, and a recurring payment gets the id
        /// of the subscription Stripe made for it.
        /// </summary>
        private async Task<string> HandleBySessionStatusAsync(string paymentStatus, SubscriptionPayment subscriptionPayment)
        {
            // The comparison is exact and case-sensitive; any other status, including null,
            // throws.
            if (paymentStatus != "paid")
            {
                throw new UserFriendlyException(L("PaymentIsNotPaid"));
            }

            // First throws when the payment has no SessionId record. When there are several, the
            // oldest wins, because the list is ordered by id.
            var sessionId = (await GetExtensionDataAsync(subscriptionPayment.Id)).First(d => d.Key == StripePaymentExtensionDataKeys.SessionId).Value;
            var session = await new SessionService().GetAsync(sessionId);
            // Stripe amounts are in cents, so an AmountTotal of 4999 adds 49.99. A null total adds
            // nothing, and += keeps any amount already recorded.
            subscriptionPayment.AmountPaid += (session.AmountTotal ?? 0) / 100m;
            return subscriptionPayment.IsRecurring ? session.SubscriptionId : null;
        }

        private async Task UpdateTenantEditionAsync(int tenantId, int editionId)
        {
            var tenant = await TenantManager.GetByIdAsync(tenantId);
            // Only the edition changes; subscription dates are not touched here.
            tenant.EditionId = editionId;
            await TenantManager.UpdateAsync(tenant);
        }

        private async Task<long> GetValidPaymentIdOrThrow(string sessionId)
        {
            // Finds the payment through the extension row that stores this session id under the
            // SessionId key.
            var extensionData = await _subscriptionPaymentExtensionDataRepository.FirstOrDefaultAsync(d =>
                d.Key == StripePaymentExtensionDataKeys.SessionId && d.Value == sessionId);
            if (extensionData == null)
            {
                throw new UserFriendlyException(L("PaymentNotFound"));
            }

            return extensionData.SubscriptionPaymentId;
        }

        /// <summary>
        /// A new unpaid payment for the edition at its price for the period, reached again through the tenancy's redirect uid.
        /// </summary>
        private async Task<SubscriptionPayment> CreateSubscriptionPaymentAsync(SubscribableEdition edition, StripeCreatePaymentSessionInput input, SubscriptionPaymentGatewayType gateway)
        {
            var tenant = await TenantManager.GetByIdAsync(input.TenantId);
            // The same edition as now means Extend, no edition yet means NewRegistration, and any
            // other edition means Upgrade. For example, a tenant on edition 2 paying for edition 3
            // gets Upgrade.
            var paymentType = tenant.EditionId == edition.Id
                ? EditionPaymentType.Extend
                : tenant.EditionId == null ? EditionPaymentType.NewRegistration : EditionPaymentType.Upgrade;

            // The amount comes from the edition manager for the chosen period, with the upgrade
            // flag set only for Upgrade. IsRecurring holds only for RecurringAutomatic.
            var payment = new SubscriptionPayment
            {
                TenantId = tenant.Id,
                Edition = edition,
                EditionId = edition.Id,
                Amount = await _editionManager.CalculateUpgradePriceAsync(edition, 0, input.PaymentPeriodType, paymentType == EditionPaymentType.Upgrade, null),
                Gateway = gateway,
                PaymentPeriodType = input.PaymentPeriodType,
                EditionPaymentType = paymentType,
                IsRecurring = input.SubscriptionPaymentType == SubscriptionPaymentType.RecurringAutomatic
            };
            // The id is read back so it can go into session metadata and the redirect cache.
            payment.Id = await _subscriptionPaymentRepository.InsertAndGetIdAsync(payment);

            // The cached uid is the payment id as text; GetStripeSessionIdForRedirectionUidAsync
            // parses it back.
            await _cacheManager.SetRedirectUidAsync(tenant.TenancyName, payment.Id.ToString());
            return payment;
        }

        /// <summary>
        /// The Stripe plan of the id, made with the amount and currency when Stripe has none.
        /// </summary>
        private async Task<Plan> stripePlanExists(string planId, string currency, decimal amount)
        {
            var planService = new PlanService();
            try
            {
                return await planService.GetAsync(planId);
            }
            catch (StripeException exception) when (exception.StripeError?.Code == "resource_missing")
            {
                // Only a missing-resource error leads to creation; any other Stripe error
                // propagates. The new plan bills every N months, where N is the last underscore
                // part of the id, so plan_7_3_12 gives IntervalCount 12. An existing plan is
                // returned unchanged, even when the amount differs.
                return await planService.CreateAsync(new PlanCreateOptions
                {
                    Id = planId,
                    Amount = ToCents(amount),
                    Currency = currency,
                    Interval = "month",
                    IntervalCount = long.Parse(planId.Split('_').Last()),
                    Product = new PlanProductOptions { Name = planId }
                });
            }
        }

        /// <summary>
        /// Tenant 7, edition 3 and period value 12 give plan_7_3_12. Every payment for that
        /// combination reuses one plan, and its last part is what stripePlanExists parses as the
        /// interval.
        /// </summary>
        private static string GetPlanId(int tenantId, int editionId, SubscriptionPaymentPeriodType periodType)
        {
            return string.Join("_", "plan", tenantId, editionId, (int)periodType);
        }

        private SessionCreateOptions CreateNewSession(int upgradeEditionId, long subscriptionPaymentId, Plan plan)
        {
            // Subscription mode bills through the plan. The edition to move to travels in metadata
            // beside the payment id.
            var options = CreateSessionOptions(subscriptionPaymentId, "subscription");
            options.Metadata["upgradeEditionId"] = upgradeEditionId.ToString();
            options.LineItems = new List<SessionLineItemOptions> { new SessionLineItemOptions { Price = plan.Id, Quantity = 1 } };
            return options;
        }

        /// <summary>
        /// A one-off checkout of the payment's amount, in the input's currency.
        /// </summary>
        private SessionCreateOptions CreateNewSession(StripeCreatePaymentSessionInput input, long subscriptionPaymentId)
        {
            // Get throws when the payment does not exist, and payment.Edition must be non-null for
            // the product name.
            var payment = _subscriptionPaymentRepository.Get(subscriptionPaymentId);
            var options = CreateSessionOptions(subscriptionPaymentId, "payment");
            options.LineItems = new List<SessionLineItemOptions>
            {
                new SessionLineItemOptions
                {
                    Quantity = 1,
                    PriceData = new SessionLineItemPriceDataOptions
                    {
                        Currency = input.Currency,
                        UnitAmount = ToCents(payment.Amount),
                        ProductData = new SessionLineItemPriceDataProductDataOptions { Name = payment.Edition.DisplayName }
                    }
                }
            };
            return options;
        }

        private SessionCreateOptions CreateSessionOptions(long subscriptionPaymentId, string mode)
        {
            // Card is the only payment method offered. The payment id in metadata is what ties a
            // completed session back to the payment.
            return new SessionCreateOptions
            {
                Mode = mode,
                AllowedPaymentMethodTypes = new List<string> { "card" },
                Metadata = new Dictionary<string, string> { [SessionUtil.PaymentIdKey] = subscriptionPaymentId.ToString() },
                SuccessUrl = _stripePaymentGatewayConfiguration.SuccessUrl,
                CancelUrl = _stripePaymentGatewayConfiguration.CancelUrl
            };
        }

        private static long ToCents(decimal amount)
        {
            // Rounds to whole cents with the default midpoint rule, which rounds to even: 10.005
            // becomes 1000 and 10.015 becomes 1002.
            return (long)Math.Round(amount * 100);
        }

        /// <summary>
        /// Without a tenancy name the caller's tenant is meant.
        /// </summary>
        private async Task NormalizeAsync(StripePaymentResultInput input)
        {
            // A missing name is filled in only for a caller inside a tenant; a host caller keeps
            // the empty name.
            if (string.IsNullOrEmpty(input.TenancyName) && AbpSession.TenantId.HasValue)
            {
                input.TenancyName = (await GetCurrentTenantAsync()).TenancyName;
            }
        }

        /// <summary>
        /// The Stripe sessions of the payment the redirect uid names.
        /// </summary>
        private async Task<IEnumerable<StripeSessionReference>> GetStripeSessionIdForRedirectionUidAsync(string redirectUid)
        {
            // A uid that is not a number yields no sessions rather than an error.
            if (!long.TryParse(redirectUid, out var paymentId))
            {
                return new StripeSessionReference[0];
            }

            return (await GetExtensionDataAsync(paymentId))
                .Where(d => d.Key == StripePaymentExtensionDataKeys.SessionId)
                .Select(d => new StripeSessionReference { ExternalId = d.Value });
        }

        private async Task<object> GetExtensionDataAsObject(long subscriptionPaymentId)
        {
            // Repeated keys collapse to the newest value, because the list is in id order and Last
            // is taken.
            return (await GetExtensionDataAsync(subscriptionPaymentId)).GroupBy(d => d.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        private Task<List<SubscriptionPaymentExtensionData>> GetExtensionDataAsync(long subscriptionPaymentId)
        {
            // The First and Last picks made by the callers depend on this id ordering.
            return _subscriptionPaymentExtensionDataRepository.GetAll()
                .Where(d => d.SubscriptionPaymentId == subscriptionPaymentId)
                .OrderBy(d => d.Id)
                .ToListAsync();
        }

        private class StripeSessionReference
        {
            public string ExternalId { get; set; }
        }
    }
}
