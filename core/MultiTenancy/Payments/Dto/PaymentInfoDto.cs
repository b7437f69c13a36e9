/*
 * Edition entity to pay for, with an additional price beside it.
 */
using Peltafen.Compliance.Editions;

namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class PaymentInfoDto
    {
        public SubscribableEdition Edition { get; set; }

        public decimal AdditionalPrice { get; set; }
    }
}
