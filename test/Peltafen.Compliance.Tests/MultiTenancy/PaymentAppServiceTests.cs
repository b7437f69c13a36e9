/*
 * Tests IPaymentAppService for tenant 1 with a "Pro" edition that the constructor adds with 20.
 * The tests cover prices, payments created and cancelled through the service, gateway filters, and
 * the success and failure handlers. Most tests add payments straight to the database with a chosen
 * status, period and creation time, then call a handler and read back the payment with Payment or
 * the tenant's edition and end with EditionAndEnd. The handlers are expected to act only on
 * payments in the right state: an unpaid payment leaves the tenant as it was.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Accounting;
using Peltafen.Compliance.MultiTenancy.Accounting.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Peltafen.Compliance.MultiTenancy.Payments.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class PaymentAppServiceTests : ComplianceTestBase
    {
        private readonly IPaymentAppService _service;
        private readonly int _proEditionId;

        public PaymentAppServiceTests()
        {
            _service = Resolve<IPaymentAppService>();
            _proEditionId = AddEdition("Pro", 20);
        }

        [Fact]
        public async Task The_upgrade_price_is_the_edition_for_the_period_less_the_current_one()
        {
            // 240 is 12 × 20, the figure given to AddEdition, so the tenant's current edition
            // takes nothing off here.
            var info = await _service.GetPaymentInfo(new PaymentInfoInput { UpgradeEditionId = _proEditionId, PeriodType = SubscriptionPaymentPeriodType.Annual, EditionPaymentType = EditionPaymentType.Upgrade });

            Assert.Equal(("Pro", 240m), (info.Edition.Name, info.AdditionalPrice));
        }

        [Fact]
        public async Task A_payment_is_created_unpaid_listed_read_and_cancelled()
        {
            // A monthly BuyNow is expected to be due 20, one month of the edition.
            var id = await _service.CreatePayment(new CreatePaymentDto { UpgradeEditionId = _proEditionId, PeriodType = SubscriptionPaymentPeriodType.Monthly, EditionPaymentType = EditionPaymentType.BuyNow, Gateway = SubscriptionPaymentGatewayType.PayPal });

            var payment = await _service.GetPaymentAsync(id);
            var history = await _service.GetPaymentHistory(new GetPaymentHistoryInput { MaxResultCount = 10 });
            Assert.Equal((SubscriptionPaymentStatus.NotPaid, 20m, 1), (payment.Status, payment.TotalAmountDue, payment.TenantId));
            Assert.Equal(id, history.Items.Single().Id);
            Assert.True(await _service.HasAnyPayment());

            await _service.CancelPayment(new CancelPaymentDto { PaymentId = id });
            // A cancelled payment no longer counts as a payment.
            Assert.False(await _service.HasAnyPayment());
        }

        [Fact]
        public async Task The_invoice_of_a_payment_shows_the_buyer_it_was_made_with()
        {
            var id = await _service.CreatePayment(new CreatePaymentDto
            {
                UpgradeEditionId = _proEditionId, PeriodType = SubscriptionPaymentPeriodType.Annual, EditionPaymentType = EditionPaymentType.BuyNow, Gateway = SubscriptionPaymentGatewayType.Stripe,
                BuyerInfo = new BuyerInfo { CompanyName = "Acme", Address = "Calle 1", TaxNo = "B1" }
            });

            var invoice = await Resolve<IInvoiceAppService>().GetInvoiceInfo(new EntityDto<long>(id));

            // The buyer details saved with the payment show up on the invoice, TaxNo as CIF.
            Assert.Equal(("Acme", "Calle 1", "B1"), (invoice.Company, invoice.Address, invoice.CIF));
        }

        [Fact]
        public void The_active_gateways_are_filtered_by_recurrence_and_test_mode()
        {
            // Without filters both gateways are returned. Asking for recurring payments keeps only
            // Stripe, and asking for live mode leaves none, so both gateways run in test mode
            // here.
            Assert.Equal(2, _service.GetActiveGateways(new GetActiveGatewaysInput()).Count);
            Assert.Equal(SubscriptionPaymentGatewayType.Stripe, _service.GetActiveGateways(new GetActiveGatewaysInput { IsRecurring = true }).Single().GatewayType);
            Assert.Empty(_service.GetActiveGateways(new GetActiveGatewaysInput { IsInTestMode = false }));
        }

        [Fact]
        public async Task The_last_completed_payment_is_the_latest_paid_one_of_the_last_days()
        {
            // Paid four days ago, paid one day ago, and unpaid now: the newest paid one wins and
            // the unpaid one is skipped although it is newer.
            AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.Paid, 20, DateTime.Now.AddDays(-4));
            var recent = AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.Paid, 20, DateTime.Now.AddDays(-1));
            AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.NotPaid, 0, DateTime.Now);

            Assert.Equal(recent, (await _service.GetLastCompletedPayment()).Id);
        }

        [Fact]
        public async Task Buying_or_extending_adds_the_period_only_for_a_paid_payment()
        {
            var unpaid = AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.NotPaid, 0, DateTime.Now);
            var paid = AddPayment(EditionPaymentType.Extend, SubscriptionPaymentStatus.Paid, 240, DateTime.Now);
            var endBefore = UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).SubscriptionEndDateUtc);

            // On an unpaid payment neither handler extends the subscription; the payment is only
            // moved to WaitingForApproval.
            await _service.BuyNowSucceed(unpaid);
            await _service.ExtendSucceed(unpaid);

            Assert.Equal(SubscriptionPaymentStatus.WaitingForApproval, Payment(unpaid).Status);
            Assert.Equal(endBefore, UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).SubscriptionEndDateUtc));

            // Both handlers run on the same paid payment, yet the end is twelve months from now,
            // not twenty-four, and the payment is left Commiting.
            await _service.ExtendSucceed(paid);
            await _service.BuyNowSucceed(paid);

            var tenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == 1));
            Assert.Equal(SubscriptionPaymentStatus.Commiting, Payment(paid).Status);
            Assert.Equal(DateTime.UtcNow.AddMonths(12).Date, tenant.SubscriptionEndDateUtc.Value.Date);
            Assert.Equal((SubscriptionPaymentPeriodType?)SubscriptionPaymentPeriodType.Annual, tenant.SubscriptionPeriodType);
        }

        [Fact]
        public async Task A_new_registration_is_committed_and_a_failed_payment_marked()
        {
            var registration = AddPayment(EditionPaymentType.NewRegistration, SubscriptionPaymentStatus.NotPaid, 0, DateTime.Now);
            var failed = AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.NotPaid, 0, DateTime.Now);

            // The new registration is committed although it is unpaid, while PaymentFailed marks
            // the other one Failed.
            await _service.NewRegistrationSucceed(registration);
            await _service.PaymentFailed(failed);

            Assert.Equal((SubscriptionPaymentStatus.Commiting, SubscriptionPaymentStatus.Failed), (Payment(registration).Status, Payment(failed).Status));
        }

        [Fact]
        public async Task A_paid_upgrade_sets_off_the_earlier_payment_and_waits_with_the_new_edition()
        {
            // An unpaid upgrade, an earlier completed monthly payment of 20 from ten days ago, and
            // a paid annual upgrade.
            var unpaid = AddPayment(EditionPaymentType.Upgrade, SubscriptionPaymentStatus.NotPaid, 0, DateTime.Now);
            var earlier = AddPayment(EditionPaymentType.BuyNow, SubscriptionPaymentStatus.Completed, 20, DateTime.Now.AddDays(-10), SubscriptionPaymentPeriodType.Monthly);
            var upgrade = AddPayment(EditionPaymentType.Upgrade, SubscriptionPaymentStatus.Paid, 240, DateTime.Now);

            // The unpaid upgrade must not change the tenant's edition.
            await _service.UpgradeSucceed(unpaid);
            Assert.Equal(1, UsingDbContext(c => c.Tenants.Single(t => t.Id == 1).EditionId));

            await _service.UpgradeSucceed(upgrade);

            var tenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == 1));
            Assert.Equal((_proEditionId, true), (tenant.EditionId.Value, tenant.IsUpgradePaymentWaiting));
            Assert.Equal(DateTime.Now.AddMonths(12).Date, tenant.SubscriptionEndDateUtc.Value.Date);
            // The earlier payment is set to 0 and keeps its 20 in OrgAmount, while the upgrade
            // keeps its 240.
            Assert.Equal((0m, 20m), (Payment(earlier).Amount, Payment(earlier).OrgAmount.Value));
            Assert.Equal(240m, Payment(upgrade).Amount);
        }

        [Fact]
        public async Task Free_editions_switch_without_payment_and_a_paid_one_is_refused()
        {
            var freeEditionId = UsingDbContext(c =>
            {
                // A free edition with five waiting days after expiry, and the tenant's end set to
                // a known day.
                var edition = c.SubscribableEditions.Add(new SubscribableEdition { Name = "Lite", DisplayName = "Lite", WaitingDayAfterExpire = 5 }).Entity;
                c.Tenants.Single(t => t.Id == 1).SubscriptionEndDateUtc = new DateTime(2030, 1, 1);
                c.SaveChanges();
                return edition.Id;
            });

            // Pro costs money, so this path refuses it.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.UpgradeSubscriptionCostsLessThenMinAmount(_proEditionId));
            await _service.UpgradeSubscriptionCostsLessThenMinAmount(freeEditionId);
            // Moving to Lite sets the edition and pushes the end five days, Lite's waiting days,
            // from the 1st to the 6th.
            Assert.Equal(((int?)freeEditionId, (DateTime?)new DateTime(2030, 1, 6)), EditionAndEnd());

            await _service.SwitchBetweenFreeEditions(1);
            // Switching back to edition 1 keeps the end on the 6th.
            Assert.Equal(((int?)1, (DateTime?)new DateTime(2030, 1, 6)), EditionAndEnd());
        }

        /// <summary>
        /// Amount is 20 times the period's numeric value; the tests read 20 for Monthly and 240 for
        /// Annual. Each payment is saved in its own context call and its id returned.
        /// </summary>
        private long AddPayment(EditionPaymentType type, SubscriptionPaymentStatus status, decimal amountPaid, DateTime creationTime, SubscriptionPaymentPeriodType period = SubscriptionPaymentPeriodType.Annual)
        {
            return UsingDbContext(c =>
            {
                var payment = c.SubscriptionPayments.Add(new SubscriptionPayment
                {
                    TenantId = 1, EditionId = _proEditionId, Amount = 20 * (int)period, AmountPaid = amountPaid, Status = status,
                    EditionPaymentType = type, PaymentPeriodType = period, Gateway = SubscriptionPaymentGatewayType.PayPal, CreationTime = creationTime
                }).Entity;
                c.SaveChanges();
                return payment.Id;
            });
        }

        private (int?, DateTime?) EditionAndEnd()
        {
            var tenant = UsingDbContext(c => c.Tenants.Single(t => t.Id == 1));
            return (tenant.EditionId, tenant.SubscriptionEndDateUtc);
        }

        private SubscriptionPayment Payment(long id)
        {
            return UsingDbContext(c => c.SubscriptionPayments.Single(p => p.Id == id));
        }
    }
}
