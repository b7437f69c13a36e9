/*
 * Builds invoice views for subscription payments and creates invoice rows for them. GetInvoiceInfo
 * combines a payment with its invoice, if one exists, its edition, a daily price and the buyer
 * details stored as JSON on the payment. CreateInvoice gives a payment that is not yet Completed a
 * newly numbered invoice.
 */
using System;
using System.Threading.Tasks;
using System.Transactions;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Newtonsoft.Json;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Accounting.Dto;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.Accounting
{
    public partial class InvoiceAppService : ComplianceAppServiceBase, IInvoiceAppService
    {
        public InvoiceAppService(
            ISubscriptionPaymentRepository subscriptionPaymentRepository,
            IInvoiceNumberGenerator invoiceNumberGenerator,
            EditionManager editionManager,
            IRepository<Invoice> invoiceRepository)
        {
            _subscriptionPaymentRepository = subscriptionPaymentRepository;
            _invoiceNumberGenerator = invoiceNumberGenerator;
            _editionManager = editionManager;
            _invoiceRepository = invoiceRepository;
        }

        public async Task<InvoiceDto> GetInvoiceInfo(EntityDto<long> input)
        {
            // GetAsync throws when no payment has this id, so the lookups below always have a
            // payment.
            var payment = await _subscriptionPaymentRepository.GetAsync(input.Id);

            var invoice = await _invoiceRepository.FirstOrDefaultAsync(x => x.PaymentId == payment.Id);

            var edition = await _editionManager.GetByIdAsync(payment.EditionId);

            var dailyPrice = await GetDailyPriceAsync(payment);

            // Company, address and tax number come from the buyer JSON stored on the payment, not
            // from the invoice row.
            var buyerInfo = JsonConvert.DeserializeObject<BuyerInfo>(payment.BuyerInfo);

            var invoiceInfo = new InvoiceDto
            {
                PaymentId = payment.Id.ToString(),
                InvoiceNo = (invoice != null) ? invoice.InvoiceNo : "0",
                InvoiceDate = invoice?.InvoiceDate ?? default,
                EditionId = edition.Id,
                EditionDisplayName = edition.DisplayName,
                PaymentPeriodType = payment.PaymentPeriodType,
                DailyPrice = dailyPrice,
                CreationTime = payment.CreationTime,
                Gateway = payment.Gateway,
                PaymentPeriodTypeDisplayName =
                    payment.PaymentPeriodType == null
                        ? L("Monthly")
                        : L(((PaymentPeriodType)payment.PaymentPeriodType).ToString()),
                GatewayDisplayName = L(payment.Gateway.ToString()),
                Quantity = payment.UserCount,
                IndividualPrice = payment.UserCount == 0 ? payment.Amount : (payment.Amount / payment.UserCount),
                TotalAmount = payment.Amount,
                PendingAmount = invoice?.Pendingamount ?? 0,
                Status = payment.Status,
                Company = buyerInfo.CompanyName,
                Address = buyerInfo.Address,
                CIF = buyerInfo.TaxNo
            };

            return invoiceInfo;
        }

        /// <summary>
        /// The whole method runs in a unit of work at ReadUncommitted isolation.
        /// </summary>
        [UnitOfWork(IsolationLevel.ReadUncommitted)]
        public async Task CreateInvoice(CreateInvoiceDto input)
        {
            var payment = await _subscriptionPaymentRepository.GetAsync(input.SubscriptionPaymentId);

            const string paymentTableName = "AbpSubscriptionPayments";

            // Status is compared by its enum name. A Completed payment gets no invoice. Nothing
            // checks for an existing invoice, so repeated calls for a non-completed payment insert
            // one invoice each.
            if (payment.Status.ToString() != "Completed")
            {
                // The new number is requested from the generator, keyed by the payment table's
                // name.
                string invoiceNo = await _invoiceNumberGenerator.GetNewInvoiceNumber(paymentTableName);

                // InvoiceDate takes the server's local time from DateTime.Now.
                var invoice = new Invoice
                {
                    InvoiceNo = invoiceNo,
                    PaymentId = input.SubscriptionPaymentId,
                    InvoiceDate = DateTime.Now
                };

                await _invoiceRepository.InsertAsync(invoice);
            }
        }
    }
}
