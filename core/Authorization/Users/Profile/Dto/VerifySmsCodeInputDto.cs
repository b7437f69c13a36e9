/*
 * Phone number and the code received for it, for verification.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class VerifySmsCodeInputDto
    {
        public string PhoneNumber { get; set; }

        public string Code { get; set; }
    }
}
