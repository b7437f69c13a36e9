using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    public partial class InvoiceAppService
    {
        private readonly ISubscriptionPaymentRepository _subscriptionPaymentRepository;
        private readonly IInvoiceNumberGenerator _invoiceNumberGenerator;
        private readonly EditionManager _editionManager;
        private readonly IRepository<Invoice> _invoiceRepository;

        /// <summary>
        /// The amount spread over the days of the period paid for, a month when the payment has no period.
        /// </summary>
        private Task<decimal> GetDailyPriceAsync(SubscriptionPayment payment)
        {
            var months = (int?)payment.PaymentPeriodType ?? (int)SubscriptionPaymentPeriodType.Monthly;
            var days = (payment.CreationTime.AddMonths(months) - payment.CreationTime).Days;
            return Task.FromResult(payment.Amount / days);
        }
    }
}
