/*
 * PayPal settings sent to callers: client id, demo login, active flag and environment, with no
 * secret key.
 */
namespace Peltafen.Compliance.MultiTenancy.Payments.PayPal.Dto
{
    public class PayPalConfigurationDto
    {
        public string ClientId { get; set; }

        public string DemoUsername { get; set; }

        public string DemoPassword { get; set; }

        public bool IsActive { get; set; }

        public string Environment { get; set; }
    }
}
