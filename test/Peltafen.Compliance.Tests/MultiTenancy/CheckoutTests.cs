/*
 * Tests the Stripe and PayPal payment services for tenant 1. The constructor adds a "Pro" edition
 * with 20, and every session asks for 240 a year for it. Stripe tests create a checkout session,
 * mark it paid through StripeServerStandIn and then confirm it. The PayPal test captures orders
 * through PayPalServerStandIn, then confirms them against a payment added to the database.
 * Extension data rows of a payment are read back in insertion order to check what each step
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.UI;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.MultiTenancy.Payments.PayPal;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe;
using Peltafen.Compliance.MultiTenancy.Payments.Stripe.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class CheckoutTests : ComplianceTestBase
    {
        private readonly int _proEditionId;

        public CheckoutTests()
        {
            _proEditionId = AddEdition("Pro", 20);
        }

        [Fact]
        public async Task The_gateway_configurations_come_from_the_settings()
        {
            LoginAsHostAdmin();
            // Set at application level, so both GetConfiguration calls below read these values.
            await Resolve<ISettingManager>().ChangeSettingForApplicationAsync(StripePaymentGatewayConfiguration.PublishableKeySetting, "pk_test_1");
            await Resolve<ISettingManager>().ChangeSettingForApplicationAsync(PayPalPaymentGatewayConfiguration.ClientIdSetting, "client-1");

            Assert.Equal("pk_test_1", Resolve<IStripePaymentAppService>().GetConfiguration().PublishableKey);
            var payPal = Resolve<IPayPalPaymentAppService>().GetConfiguration();
            // Only the client id was set; "sandbox" and IsActive true come from the
            // configuration's own defaults.
            Assert.Equal(("client-1", "sandbox", true), (payPal.ClientId, payPal.Environment, payPal.IsActive));
        }

        [Fact]
        public async Task A_checkout_session_is_made_at_Stripe_for_a_new_unpaid_payment()
        {
            var service = Resolve<IStripePaymentAppService>();

            var sessionId = await service.CreatePaymentSession(SessionInput(SubscriptionPaymentType.Paid));

            var payment = await service.GetPaymentAsync(new StripeGetPaymentInput { StripeSessionId = sessionId });
            // The session input carries an UpgradeEditionId, and the stored payment is expected as
            // an unpaid Upgrade of 240.
            Assert.Equal((SubscriptionPaymentStatus.NotPaid, 240m, EditionPaymentType.Upgrade), (payment.Status, payment.Amount, payment.EditionPaymentType));
            // Two rows are stored, in this order: the Stripe session id and the payment method
            // "card".
            Assert.Equal(new[] { ("SessionId", sessionId), ("StripePaymentMethod", "card") }, ExtensionData(payment.Id));
            var session = await new Stripe.Checkout.SessionService().GetAsync(sessionId);
            // Stripe counts in the smallest currency unit, so 240 eur is 24000;
            // SessionUtil.GetPaymentId reads the payment id back from the session.
            Assert.Equal((payment.Id, 24000L, "unpaid"), (SessionUtil.GetPaymentId(session).Value, session.AmountTotal.Value, session.PaymentStatus));
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.GetPaymentAsync(new StripeGetPaymentInput { StripeSessionId = "cs_unknown" }));
        }

        [Fact]
        public async Task A_Stripe_payment_changes_the_edition_only_once_its_session_is_paid()
        {
            var service = Resolve<IStripePaymentAppService>();
            var sessionId = await service.CreatePaymentSession(SessionInput(SubscriptionPaymentType.Paid));
            var confirm = new StripeConfirmPaymentInput { SessionId = sessionId };
            var result = new StripePaymentResultInput { SessionId = sessionId, TenancyName = "Default" };

            // Confirming while the session is still unpaid is refused, and the tenant keeps
            // edition 1.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.ConfirmPayment(confirm));
            Assert.Equal(1, UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).EditionId));
            Assert.Null((await service.GetPaymentResult(result)).AdditionalData);

            // Only after this call does the session count as paid, so the same confirm input now
            // succeeds.
            Resolve<StripeServerStandIn>().MarkSessionPaid(sessionId);
            await service.ConfirmPayment(confirm);

            var payment = UsingDbContext(c => c.SubscriptionPayments.Single());
            Assert.Equal(_proEditionId, UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).EditionId));
            // The session id becomes the payment's external id, and the full 240 is recorded as
            // paid.
            Assert.Equal((SubscriptionPaymentStatus.Completed, sessionId, 240m), (payment.Status, payment.ExternalPaymentId, payment.AmountPaid));
            var output = await service.GetPaymentResult(result);
            Assert.Equal(sessionId, ((Dictionary<string, string>)output.AdditionalData)["SessionId"]);
            // A second confirmation of the same session fails with ApplicationException, not with
            // the UserFriendlyException of the unpaid case.
            await Assert.ThrowsAsync<ApplicationException>(() => service.ConfirmPayment(confirm));
        }

        [Fact]
        public async Task A_recurring_payment_gets_a_plan_and_keeps_its_Stripe_subscription()
        {
            var service = Resolve<IStripePaymentAppService>();

            var sessionId = await service.CreatePaymentSession(SessionInput(SubscriptionPaymentType.RecurringAutomatic));
            Resolve<StripeServerStandIn>().MarkSessionPaid(sessionId);
            await service.ConfirmPayment(new StripeConfirmPaymentInput { SessionId = sessionId });

            // The plan id is "plan_1_", the edition id and 12, and the 12 matches the interval
            // count read back below.
            var plan = await new Stripe.PlanService().GetAsync("plan_1_" + _proEditionId + "_12");
            // 24000 is 240 eur in cents, charged every 12 intervals.
            Assert.Equal((24000L, "eur", 12L), (plan.Amount.Value, plan.Currency, plan.IntervalCount));
            Assert.StartsWith("sub_", ExtensionData(UsingDbContext(c => c.SubscriptionPayments.Single().Id)).Single(d => d.Item1 == "SubscriptionId").Item2);
        }

        [Fact]
        public async Task A_PayPal_order_pays_the_payment_only_when_captured_for_its_amount_and_currency()
        {
            var paymentId = UsingDbContext(c =>
            {
                // Added straight to the database, unpaid, so only ConfirmPayment can change its
                // state.
                var payment = c.SubscriptionPayments.Add(new SubscriptionPayment { TenantId = 1, EditionId = _proEditionId, Amount = 240, EditionPaymentType = EditionPaymentType.BuyNow, PaymentPeriodType = SubscriptionPaymentPeriodType.Annual }).Entity;
                c.SaveChanges();
                return payment.Id;
            });
            var payPal = Resolve<PayPalServerStandIn>();
            // Each order is wrong in one way: "LESS" pays a tenth of the 240, "EUROS" pays in EUR,
            // and "PAID" is right; "NOT-CAPTURED" is never captured at all.
            payPal.CaptureOrder("LESS", "24.00", "USD");
            payPal.CaptureOrder("EUROS", "240.00", "EUR");
            payPal.CaptureOrder("PAID", "240.00", "USD");
            var service = Resolve<IPayPalPaymentAppService>();

            foreach (var orderId in new[] { "NOT-CAPTURED", "LESS", "EUROS" })
            {
                await Assert.ThrowsAsync<UserFriendlyException>(() => service.ConfirmPayment(paymentId, orderId));
            }
            // A reference Tuple is used in the query because C# expression trees cannot hold tuple
            // literals; the three refusals must leave the payment NotPaid with nothing paid.
            Assert.Equal((SubscriptionPaymentStatus.NotPaid, 0m), UsingDbContext(c => c.SubscriptionPayments.Select(p => new Tuple<SubscriptionPaymentStatus, decimal>(p.Status, p.AmountPaid)).Single()).ToValueTuple());

            await service.ConfirmPayment(paymentId, "PAID");
            // BuyNowSucceed is called separately after the confirmation.
            await Resolve<IPaymentAppService>().BuyNowSucceed(paymentId);

            var paid = UsingDbContext(c => c.SubscriptionPayments.Single());
            Assert.Equal((240m, "PAID"), (paid.AmountPaid, paid.ExternalPaymentId));
            // Only the date is compared, so the time between the calls doesn't matter; an annual
            // buy ends twelve months from now.
            Assert.Equal(DateTime.UtcNow.AddMonths(12).Date, UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).SubscriptionEndDateUtc).Value.Date);
            // Confirming an already paid payment is refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.ConfirmPayment(paymentId, "PAID"));
        }

        /// <summary>
        /// Builds an annual request in eur for 240 that moves tenant 1 to the Pro edition; only the
        /// payment type changes between tests.
        /// </summary>
        private StripeCreatePaymentSessionInput SessionInput(SubscriptionPaymentType type)
        {
            return new StripeCreatePaymentSessionInput
            {
                EditionId = _proEditionId, TenantId = 1, UpgradeEditionId = _proEditionId, SubscriptionPaymentType = type,
                PaymentPeriodType = SubscriptionPaymentPeriodType.Annual, Currency = "eur", TotalAmount = 240
            };
        }

        /// <summary>
        /// The rows are loaded with ToList before projecting to value tuples, because the database
        /// query cannot build tuple literals; ordering by Id keeps them in the order they were
        /// stored.
        /// </summary>
        private (string, string)[] ExtensionData(long paymentId)
        {
            return UsingDbContext(c => c.SubscriptionPaymentExtensionDatas.Where(d => d.SubscriptionPaymentId == paymentId).OrderBy(d => d.Id).ToList())
                .Select(d => (d.Key, d.Value)).ToArray();
        }
    }
}
