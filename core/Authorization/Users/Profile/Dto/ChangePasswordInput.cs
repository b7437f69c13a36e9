/*
 * Carries the current and the new password for a password change.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class ChangePasswordInput
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
