/*
 * Carries one invoice for display: payment and invoice identifiers, the invoice date, edition and
 * billing period, gateway, price and amount fields, payment status, and the buyer's company,
 * address and CIF. Enum values travel with ready-made display names beside them.
 */
using System;
using Peltafen.Compliance.MultiTenancy.Payments;

namespace Peltafen.Compliance.MultiTenancy.Accounting.Dto
{
    public class InvoiceDto
    {
        public string PaymentId { get; set; }

        public string InvoiceNo { get; set; }

        public DateTime InvoiceDate { get; set; }

        public int EditionId { get; set; }

        public string EditionDisplayName { get; set; }

        /// <summary>
        /// Nullable, so an invoice can carry no billing period.
        /// </summary>
        public SubscriptionPaymentPeriodType? PaymentPeriodType { get; set; }

        public string PaymentPeriodTypeDisplayName { get; set; }

        public decimal DailyPrice { get; set; }

        public DateTime CreationTime { get; set; }

        public SubscriptionPaymentGatewayType Gateway { get; set; }

        public string GatewayDisplayName { get; set; }

        public int Quantity { get; set; }

        public decimal IndividualPrice { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal PendingAmount { get; set; }

        public SubscriptionPaymentStatus Status { get; set; }

        public string Company { get; set; }

        public string Address { get; set; }

        public string CIF { get; set; }
    }
}
