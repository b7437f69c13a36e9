/*
 * Tests recurring payment switching and invoices for tenant 1. The first test gathers the events
 * raised by the subscription service in a shared list and checks them after the calls. The second
 * test adds payments straight to the database, asks the invoice service for invoices, and reads
 * one back to check its numbering and its price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Events.Bus;
using Abp.UI;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.MultiTenancy.Accounting;
using Peltafen.Compliance.MultiTenancy.Accounting.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;
using Xunit;

namespace Peltafen.Compliance.Tests.MultiTenancy
{
    public class SubscriptionAndInvoiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task Recurring_payments_are_switched_by_events_and_refused_without_an_edition()
        {
            var events = new List<object>();
            // Both handlers append to one list, so its order shows the order in which the events
            // were raised.
            Resolve<IEventBus>().Register<RecurringPaymentsDisabledEventData>(e => events.Add(e));
            Resolve<IEventBus>().Register<RecurringPaymentsEnabledEventData>(e => events.Add(e));
            var service = Resolve<ISubscriptionAppService>();

            await service.DisableRecurringPayments();
            await service.EnableRecurringPayments();
            UsingDbContext(c =>
            {
                // Removing the edition comes after both calls, so the events checked below were
                // raised while edition 1 was set.
                c.Tenants.Single(t => t.Id == 1).EditionId = null;
                return c.SaveChanges();
            });

            var disabled = Assert.IsType<RecurringPaymentsDisabledEventData>(events[0]);
            Assert.Equal((1, 1), (disabled.TenantId, disabled.EditionId));
            Assert.IsType<RecurringPaymentsEnabledEventData>(events[1]);
            // Without an edition the tenant cannot switch recurring payments.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.DisableRecurringPayments());
        }

        [Fact]
        public async Task An_invoice_is_numbered_for_a_payment_not_yet_completed_and_read_back()
        {
            var paid = AddPayment(SubscriptionPaymentStatus.Paid, 300, "{\"CompanyName\":\"Acme\",\"Address\":\"Calle 1\",\"TaxNo\":\"B1\"}");
            var other = AddPayment(SubscriptionPaymentStatus.Paid, 10, "{}");
            var completed = AddPayment(SubscriptionPaymentStatus.Completed, 10, "{}");
            var service = Resolve<IInvoiceAppService>();

            // The order matters: "other" gets the first invoice number, so the payment checked
            // below gets "2".
            await service.CreateInvoice(new CreateInvoiceDto { SubscriptionPaymentId = other });
            await service.CreateInvoice(new CreateInvoiceDto { SubscriptionPaymentId = paid });
            await service.CreateInvoice(new CreateInvoiceDto { SubscriptionPaymentId = completed });
            var info = await service.GetInvoiceInfo(new EntityDto<long>(paid));

            Assert.Equal((paid.ToString(), "2", "Standard", "Acme", "B1"), (info.PaymentId, info.InvoiceNo, info.EditionDisplayName, info.Company, info.CIF));
            // Quantity is the payment's UserCount of 3, and 100 is 300 / 3 per user.
            Assert.Equal((3, 100m, 300m), (info.Quantity, info.IndividualPrice, info.TotalAmount));
            // An annual payment of 300 gives 300 / 365 a day, compared to four decimals.
            Assert.Equal(Math.Round(300m / 365, 4), Math.Round(info.DailyPrice, 4));
            // A Completed payment gets no invoice.
            Assert.False(UsingDbContext(c => c.Invoices.Any(i => i.PaymentId == completed)));
        }

        /// <summary>
        /// BuyerInfo is stored as a JSON string, which the invoice reads for company, address and
        /// tax number; UserCount is always 3, and the creation time is fixed.
        /// </summary>
        private long AddPayment(SubscriptionPaymentStatus status, decimal amount, string buyerInfo)
        {
            return UsingDbContext(c =>
            {
                var payment = c.SubscriptionPayments.Add(new SubscriptionPayment
                {
                    TenantId = 1, EditionId = 1, Amount = amount, Status = status, Gateway = SubscriptionPaymentGatewayType.Stripe,
                    PaymentPeriodType = SubscriptionPaymentPeriodType.Annual, UserCount = 3, BuyerInfo = buyerInfo, CreationTime = new DateTime(2025, 3, 1)
                }).Entity;
                c.SaveChanges();
                return payment.Id;
            });
        }
    }
}
