/*
 * Names the uploaded picture by its file token.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class UpdateProfilePictureInput
    {
        public string FileToken { get; set; }
    }
}
