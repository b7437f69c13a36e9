/*
 * Payment history row copied by AutoMapper from SubscriptionPayment through matching names, with
 * EntityDto<long> supplying the long Id. PaymentDate and PaymentPeriodType are nullable, so a row
 * may have neither, while CreationTime always has a value.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    [AutoMapFrom(typeof(SubscriptionPayment))]
    public class SubscriptionPaymentListDto : EntityDto<long>
    {
        public int EditionId { get; set; }

        public decimal Amount { get; set; }

        public SubscriptionPaymentStatus Status { get; set; }

        public SubscriptionPaymentGatewayType Gateway { get; set; }

        public SubscriptionPaymentPeriodType? PaymentPeriodType { get; set; }

        public EditionPaymentType EditionPaymentType { get; set; }

        public string ExternalPaymentId { get; set; }

        public DateTime? PaymentDate { get; set; }

        public string InvoiceNo { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
