/*
 * Phone number to which a verification code is sent.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class SendVerificationSmsInputDto
    {
        public string PhoneNumber { get; set; }
    }
}
