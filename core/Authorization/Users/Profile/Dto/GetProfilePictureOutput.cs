/*
 * Carries a profile picture as a string, given to the constructor.
 */
namespace Peltafen.Compliance.Authorization.Users.Profile.Dto
{
    public class GetProfilePictureOutput
    {
        public GetProfilePictureOutput(string profilePicture)
        {
            ProfilePicture = profilePicture;
        }

        public string ProfilePicture { get; set; }
    }
}
