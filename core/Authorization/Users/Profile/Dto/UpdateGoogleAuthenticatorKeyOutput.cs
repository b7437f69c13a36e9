/*
 * Returns the URL of the QR image used for authenticator setup.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class UpdateGoogleAuthenticatorKeyOutput
    {
        public string QrCodeSetupImageUrl { get; set; }
    }
}
