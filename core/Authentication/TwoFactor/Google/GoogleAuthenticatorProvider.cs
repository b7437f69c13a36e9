/*
 * Holds the provider name string for the authenticator two-factor method.
 */
namespace Peltafen.Compliance.Authentication.TwoFactor.Google
{
    public static class GoogleAuthenticatorProvider
    {
        public const string Name = "GoogleAuthenticator";
    }
}
