/*
 * Optional flags matched against a gateway's recurring support and test mode.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.Dto
{
    public class GetActiveGatewaysInput
    {
        public bool? IsRecurring { get; set; }

        public bool? IsInTestMode { get; set; }
    }
}
