/*
 * Wraps the password complexity setting returned to the client.
 */
using Peltafen.Compliance.Security;

namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class GetPasswordComplexitySettingOutput
    {
        public PasswordComplexitySetting Setting { get; set; }
    }
}
