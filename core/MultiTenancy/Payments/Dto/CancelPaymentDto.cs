/*
 * Names the payment to cancel by its long id.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class CancelPaymentDto
    {
        public long PaymentId { get; set; }
    }
}
