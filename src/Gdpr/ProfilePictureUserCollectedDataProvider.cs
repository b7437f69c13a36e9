/*
 * Contributes the user's stored profile picture, when there is one, as a single file in the
 * collected-data package.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Abp;
using Abp.IO.Extensions;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Gdpr
{
    public partial class ProfilePictureUserCollectedDataProvider : IUserCollectedDataProvider
    {
        public async Task<List<FileDto>> GetFiles(UserIdentifier user)
        {
            var result = new List<FileDto>();

            var currentUser = await UserManager.GetUserAsync(user);
            // A missing picture id, a missing binary object and null bytes all end the same way:
            // an empty list, so the export continues without a picture.
            if (currentUser.ProfilePictureId == null)
            {
                return result;
            }

            var profilePictureFile = await BinaryObjectManager.GetOrNullAsync(currentUser.ProfilePictureId.Value);
            if (profilePictureFile == null || profilePictureFile.Bytes == null)
            {
                return result;
            }

            // ToArray copies the stored bytes into a new array, which becomes the file content.
            using var memoryStream = new MemoryStream(profilePictureFile.Bytes);
            result.Add(
                new FileDto("profile-picture.png", memoryStream.ToArray())
            );

            return result;
        }
    }
}
