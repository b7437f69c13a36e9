/*
 * Exports the user's profile as one JSON file. The user entity is mapped to
 * ExportedUserProfileData and serialized to UTF-8 with System.Text.Json.
 */
#region using statements

using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Abp;
using Abp.ObjectMapping;
using Abp.UI;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authorization.Users.Profile.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.MultiTenancy;
using Microsoft.EntityFrameworkCore;

#endregion

namespace Peltafen.Compliance.Gdpr
{
    public partial class ProfileUserCollectedDataProvider : IUserCollectedDataProvider
    {
        public async Task<List<FileDto>> GetFiles(UserIdentifier user)
        {
            // A non-null TenantId must name an existing tenant, or a localized error stops the
            // export. A null TenantId means a host user and skips this check.
            if (user.TenantId != null)
            {
                var tenant = await TenantManager.GetByIdAsync(user.TenantId.Value);
                if (tenant == null)
                {
                    throw new UserFriendlyException(L("UnknownTenantWithIdOfX", user.TenantId.Value));
                }
            }

            // The lookup runs with the user's tenant in scope so the user can be found by id. A
            // user that is not found yields an empty list rather than an error.
            using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
            {
                var existingUser = await UserManager.FindByIdAsync(user.UserId.ToString());
                if (existingUser != null)
                {
                    var userProfileData = ObjectMapper.Map<ExportedUserProfileData>(existingUser);
                    return new List<FileDto>
                    {
                        new("profile.json", JsonSerializer.SerializeToUtf8Bytes(userProfileData))
                    };
                }
            }

            return new List<FileDto>();
        }
    }
}
