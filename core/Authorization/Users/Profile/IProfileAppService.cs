/*
 * Application-service contract for the signed-in user's own profile: reading and saving the edit
 * form, password and language changes, two-factor setup by authenticator or SMS, profile pictures
 * and preparing the user's collected data.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Authorization.Users.Profile.Dto;
using Peltafen.Compliance.Friendships.Dto;

namespace Peltafen.Compliance.Authorization.Users.Profile
{
    public interface IProfileAppService : IApplicationService
    {
        Task<CurrentUserProfileEditDto> GetCurrentUserProfileForEdit();

        Task UpdateCurrentUserProfile(CurrentUserProfileEditDto input);

        Task ChangePassword(ChangePasswordInput input);

        Task ChangeLanguage(ChangeUserLanguageDto input);

        Task<GetPasswordComplexitySettingOutput> GetPasswordComplexitySetting();

        Task<UpdateGoogleAuthenticatorKeyOutput> UpdateGoogleAuthenticatorKey();

        Task DisableGoogleAuthenticator();

        Task SendVerificationSms(SendVerificationSmsInputDto input);

        Task VerifySmsCode(VerifySmsCodeInputDto input);

        Task UpdateProfilePicture(UpdateProfilePictureInput input);

        Task<GetProfilePictureOutput> GetProfilePicture();

        /// <summary>
        /// Pictures can be fetched for the current user, by user id, by username or for a friend;
        /// each comes back wrapped in GetProfilePictureOutput.
        /// </summary>
        Task<GetProfilePictureOutput> GetProfilePictureByUser(long userId);

        Task<GetProfilePictureOutput> GetProfilePictureByUserName(string username);

        Task<GetProfilePictureOutput> GetFriendProfilePicture(GetFriendProfilePictureInput input);

        Task PrepareCollectedData();
    }
}
