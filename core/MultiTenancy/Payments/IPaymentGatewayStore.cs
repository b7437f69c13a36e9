/*
 * Supplies every known gateway with its active, recurring and test flags.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public interface IPaymentGatewayStore
    {
        IEnumerable<PaymentGatewayModel> GetAll();
    }
}
