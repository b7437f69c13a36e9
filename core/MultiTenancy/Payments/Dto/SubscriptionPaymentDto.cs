/*
 * Full payment view mapped from SubscriptionPayment: the list fields plus tenant, amount paid,
 * total due and whether it recurs.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    [AutoMapFrom(typeof(SubscriptionPayment))]
    public class SubscriptionPaymentDto : SubscriptionPaymentListDto
    {
        public int TenantId { get; set; }

        public decimal AmountPaid { get; set; }

        public decimal TotalAmountDue { get; set; }

        public bool IsRecurring { get; set; }
    }
}
