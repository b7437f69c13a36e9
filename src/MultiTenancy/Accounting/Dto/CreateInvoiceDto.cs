/*
 * Carries the id of the subscription payment to invoice.
 */
namespace Peltafen.Compliance.MultiTenancy.Accounting.Dto
{
    public class CreateInvoiceDto
    {
        public long SubscriptionPaymentId { get; set; }
    }
}
