/*
 * Reads the picture from this application's binary object store, inside a unit of work.
 */
using System;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Uow;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Authorization.Users.Profile
{
    /// <summary>
    /// The user's stored profile picture as base64, or an empty string when the user has none.
    /// </summary>
    public class LocalProfileImageService : IProfileImageService, ITransientDependency
    {
        private readonly UserManager _userManager;
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public LocalProfileImageService(UserManager userManager, IBinaryObjectManager binaryObjectManager, IUnitOfWorkManager unitOfWorkManager)
        {
            _userManager = userManager;
            _binaryObjectManager = binaryObjectManager;
            _unitOfWorkManager = unitOfWorkManager;
        }

        [UnitOfWork]
        public virtual async Task<string> GetProfilePictureContentForUser(UserIdentifier userIdentifier)
        {
            // Switches the unit of work to the user's tenant for the lookup, so a user of another
            // tenant, or of the host when TenantId is null, can be found; the previous tenant
            // returns when the block ends.
            using (_unitOfWorkManager.Current.SetTenantId(userIdentifier.TenantId))
            {
                var user = await _userManager.FindByIdAsync(userIdentifier.UserId.ToString());
                // No user or no picture id gives the empty string, as does a picture id whose
                // stored object is missing; otherwise the bytes are encoded, so for example three
                // bytes become four base64 characters.
                if (user?.ProfilePictureId == null)
                {
                    return string.Empty;
                }

                var file = await _binaryObjectManager.GetOrNullAsync(user.ProfilePictureId.Value);
                return file == null ? string.Empty : Convert.ToBase64String(file.Bytes);
            }
        }
    }
}
