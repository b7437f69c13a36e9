/*
 * Contract for fetching a user's profile picture content as a string.
 */
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Authorization.Users.Profile
{
    public interface IProfileImageService
    {
        Task<string> GetProfilePictureContentForUser(UserIdentifier userIdentifier);
    }
}
