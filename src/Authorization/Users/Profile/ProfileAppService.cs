/*
 * Serves the signed-in user's own profile: reading and editing profile data, changing password and
 * language, managing the authenticator key, confirming a phone number by SMS, and storing or
 * fetching profile pictures. Phone confirmation takes two calls: SendVerificationSms caches a code
 * keyed by phone number, and VerifySmsCode must later be called with that same number and code.
 * Slower work, such as tax plate checks, address geolocation and preparing collected personal
 * data, is queued as background jobs instead of running inline. Picture reads go through an image
 * service from a factory, and each call disposes that service when it is done.
 */
using System;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.Extensions;
using Abp.IO.Extensions;
using Abp.Localization;
using Microsoft.AspNetCore.Hosting;
using Abp.Notifications;
using Abp.Runtime.Caching;
using Abp.Runtime.Session;
using Abp.UI;
using Abp.Zero.Configuration;
using Peltafen.Compliance.Authentication.TwoFactor.Google;
using Peltafen.Compliance.Authorization.Users.Dto;
using Peltafen.Compliance.Authorization.Users.Profile.Cache;
using Peltafen.Compliance.Authorization.Users.Profile.Dto;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.Gdpr;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Timing;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.StaticFiles;
using Peltafen.Compliance.Friendships.Dto;
using Peltafen.Compliance.Net.Sms;
using Peltafen.Compliance.Security;
using NPOI.OpenXmlFormats.Dml;

namespace Peltafen.Compliance.Authorization.Users.Profile
{
    /// <summary>
    /// Every method requires an authenticated caller unless it is marked AbpAllowAnonymous, as the
    /// password rules and two of the picture lookups are.
    /// </summary>
    [AbpAuthorize]
    public class ProfileAppService : ComplianceAppServiceBase, IProfileAppService
    {
        private readonly IFriendshipManager _friendshipManager;
        private readonly GoogleTwoFactorAuthenticateService _googleTwoFactorAuthenticateService;
        private readonly ISmsSender _smsSender;
        private readonly IAppFolders _appFolders;
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly ITimeZoneService _timezoneService;
        private readonly ICacheManager _cacheManager;
        private readonly ITempFileCacheManager _tempFileCacheManager;
        private readonly IBackgroundJobManager _backgroundJobManager;

        private readonly ProfileImageServiceFactory _profileImageServiceFactory;

        public ProfileAppService(
            IAppFolders appFolders,
            IBinaryObjectManager binaryObjectManager,
            ITimeZoneService timezoneService,
            IFriendshipManager friendshipManager,
            GoogleTwoFactorAuthenticateService googleTwoFactorAuthenticateService,
            ISmsSender smsSender,
            ICacheManager cacheManager,
            ITempFileCacheManager tempFileCacheManager,
            IBackgroundJobManager backgroundJobManager,
            ProfileImageServiceFactory profileImageServiceFactory)
        {
            _appFolders = appFolders;
            _binaryObjectManager = binaryObjectManager;
            _timezoneService = timezoneService;
            _friendshipManager = friendshipManager;
            _profileImageServiceFactory = profileImageServiceFactory;
            _googleTwoFactorAuthenticateService = googleTwoFactorAuthenticateService;
            _smsSender = smsSender;
            _cacheManager = cacheManager;
            _tempFileCacheManager = tempFileCacheManager;
            _backgroundJobManager = backgroundJobManager;
        }

        /// <summary>
        /// Auditing is off for this read; the returned DTO carries authenticator setup data.
        /// </summary>
        [DisableAuditing]
        public async Task<CurrentUserProfileEditDto> GetCurrentUserProfileForEdit()
        {
            var user = await GetCurrentUserAsync();
            var userProfileEditDto = ObjectMapper.Map<CurrentUserProfileEditDto>(user);

            // The QR code URL is built from the user's stored authenticator key plus the
            // application name and email, so the client gets setup data in the same response.
            userProfileEditDto.QrCodeSetupImageUrl = (await UserManager.GetAuthenticatorKeyAsync(user)).BuildGoogleAuthenticatorQrCodeSetupImageUrl(ComplianceConsts.ApplicationName, user.EmailAddress);

            return userProfileEditDto;
        }

        public async Task DisableGoogleAuthenticator()
        {
            var user = await GetCurrentUserAsync();
            user.IsGoogleAuthenticatorEnabled = false;
        }

        /// <summary>
        /// Replacing the key with a new GUID means an authenticator app set up with the old key no
        /// longer matches; two-factor is switched off, and the returned QR code carries the new
        /// key.
        /// </summary>
        public async Task<UpdateGoogleAuthenticatorKeyOutput> UpdateGoogleAuthenticatorKey()
        {
            var user = await GetCurrentUserAsync();
            user.GoogleAuthenticatorKey = Guid.NewGuid().ToString();

            await UserManager.SetTwoFactorEnabledAsync(user, false);

            return new UpdateGoogleAuthenticatorKeyOutput
            {
                QrCodeSetupImageUrl = user.GoogleAuthenticatorKey.BuildGoogleAuthenticatorQrCodeSetupImageUrl(ComplianceConsts.ApplicationName, user.EmailAddress)
            };
        }

        public async Task SendVerificationSms(SendVerificationSmsInputDto input)
        {
            // The upper bound is exclusive, so the code always has six digits, from 100000 to
            // 999999.
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            await _smsSender.SendAsync(input.PhoneNumber, L("SmsVerificationCodeAre{0}", code));

            // The code is cached under the phone number only after the send call returns, so
            // nothing is stored if sending throws. A second request for the same number overwrites
            // the earlier code, so only the latest one verifies.
            _cacheManager
                .GetSmsVerificationCodeCache()
                .Set(
                    input.PhoneNumber,
                    new SmsVerificationCodeCacheItem
                    {
                        Code = code
                    }
                );
        }

        /// <summary>
        /// Finishes the flow started by SendVerificationSms; the phone number must be the one the
        /// code was sent to, because it is the cache key.
        /// </summary>
        public async Task VerifySmsCode(VerifySmsCodeInputDto input)
        {
            var cacheItem = await _cacheManager
                .GetSmsVerificationCodeCache()
                .GetOrDefaultAsync(input.PhoneNumber);

            // A null item means no code was sent to this number, or the entry has left the cache.
            if (cacheItem == null)
            {
                throw new UserFriendlyException(L("SmsVerificationCodeIsNotValidOrExpired"));
            }

            // Codes from SendVerificationSms are digits only, so ignoring case has no effect on
            // them.
            if (!string.Equals(cacheItem.Code, input.Code, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new UserFriendlyException(L("SmsVerificationCodeIsNotValid"));
            }

            // The verified number replaces the user's phone number and is marked as confirmed.
            var user = await GetCurrentUserAsync();
            user.PhoneNumber = input.PhoneNumber;
            user.IsPhoneNumberConfirmed = true;
            await UserManager.UpdateAsync(user);

            // The entry is removed only after a successful update, so a used code cannot verify
            // twice, while a failed update leaves it in place for another try.
            _cacheManager.GetSmsVerificationCodeCache().Remove(input.PhoneNumber);
        }

        /// <summary>
        /// Only queues the job for the current session user; UserCollectedDataPrepareJob does the
        /// work later.
        /// </summary>
        public async Task PrepareCollectedData()
        {
            await _backgroundJobManager.EnqueueAsync<UserCollectedDataPrepareJob, UserIdentifier>(AbpSession.ToUserIdentifier());
        }

        public async Task UpdateCurrentUserProfile(CurrentUserProfileEditDto input)
        {
            var user = await GetCurrentUserAsync();
            // Takes a snapshot of the profile before the input is mapped onto the user; the file
            // comparisons at the end rely on it still holding the old values.
            var storedProfile = ObjectMapper.Map<CurrentUserProfileEditDto>(user);

            // Any change to the coordinates, for example latitude 41.0 becoming 41.1, marks the
            // location as manually set and stamps the capture time in UTC.
            if (input.AddLat != user.AddLat || input.AddLong != user.AddLong)
            {
                input.GeoLocationWay = GeoLocationType.Manual;
                input.GeoLocationCapturedDate = DateTime.UtcNow;
            }

            // This runs before mapping, so user still holds the old file value for the comparison.
            if(input.VatinDocumentFile != user.VatinDocumentFile)
                input.VatinDocumentFileLastModifiedDate = DateTime.UtcNow;

            // Individual accounts take their display name from the stored first and last name and
            // drop the company fields; FirstName "Ada" and LastName "Lee" give Name "Ada Lee",
            // whatever name the client sent.
            if (input.IsIndividual)
            {
                input.Name = user.FirstName + " " + user.LastName;
                input.KvkkNo = null;
                input.KepAddress = null;
                input.TaxArea = null;
                input.Company = null;

            }

            // Copies the adjusted input onto the user entity; each change made to input above must
            // come before this line to take effect.
            ObjectMapper.Map(input, user);

            // DateTime.MinValue is treated as "no date" and stored as null.
            if (user.GeoLocationCapturedDate == DateTime.MinValue)
                user.GeoLocationCapturedDate = null;

            if (user.StatusChangedDate == DateTime.MinValue)
                user.StatusChangedDate = null;

            // The tax plate check runs in the background on the trimmed value; the job gets the
            // user id and email, not the entity.
            if (!string.IsNullOrEmpty(input.TaxPlate))
            {
                TaxPlateCheckJobArgs args = new TaxPlateCheckJobArgs
                {
                    EmailAddress = user.EmailAddress,
                    TaxPlate = input.TaxPlate.Trim(),
                    UserId = user.Id
                };
                await _backgroundJobManager.EnqueueAsync<TaxPlateCheckJob, TaxPlateCheckJobArgs>(args);
            }
            User currentUser = await GetCurrentUserAsync();

            // Addresses of ten characters or fewer are not sent for geolocation; an 11-character
            // address is.
            if (input.Address != null && input.Address.Length > 10)
            {
                GetLocationFromAdressJobArgs addr_args = new GetLocationFromAdressJobArgs
                {
                    EmailAddress = user.EmailAddress,
                    Language = user.LastLoginLanguage,
                    UserId = user.Id,
                    IsIndividual = input.IsIndividual,
                    TaxOffice = input.TaxArea,
                    KvkkNo = input.KvkkNo,
                    _Address = input.Address
                };
                await _backgroundJobManager.EnqueueAsync<GetLocationFromAdressJob, GetLocationFromAdressJobArgs>(addr_args);
            }
            
            // When a document file changes, its earlier rejection reason is cleared, so the new
            // upload does not carry the old rejection.
            if (storedProfile.IgvIkFile!=input.IgvIkFile)
            {
                currentUser.IgvIkFileRejectReason = null;
            }
            if (storedProfile.UtilityBillFile != input.UtilityBillFile)
            {
                currentUser.UtilityBillFileRejectReason = null;
            }
            if (storedProfile.VatinDocumentFile != input.VatinDocumentFile)
            {
                currentUser.VatinDocumentFileRejectReason = null;
            }
        }

        public async Task ChangePassword(ChangePasswordInput input)
        {
            var user = await GetCurrentUserAsync();
            // Loads the tenant's password options first, so the new password is checked against
            // that tenant's rules.
            await UserManager.InitializeOptionsAsync(AbpSession.TenantId);

            // When the authenticator setting is on, the CurrentPassword field is checked as an
            // authenticator code, not as the password.
            if (SettingManager.GetSettingValue<bool>(AppSettings.UserManagement.EnableGoogleAuthenticator))
            {
                if (!await _googleTwoFactorAuthenticateService.AuthenticateAsync(input.CurrentPassword, user))
                {
                    throw new UserFriendlyException(GoogleAuthenticatorProvider.Name, L("InvalidAuthenticateCode"));
                }
            }
            else if (!await UserManager.CheckPasswordAsync(user, input.CurrentPassword))
            {
                throw new UserFriendlyException(L("YouEnteredCurrentPasswordWrongOrNewPasswordIsInvalid"));
            }

            // A failure here, such as a new password that breaks the complexity rules, gives the
            // same message as a wrong current password.
            var result = await UserManager.ChangePasswordAsync(user, input.NewPassword);

            if (!result.Succeeded)
            {
                throw new UserFriendlyException(L("YouEnteredCurrentPasswordWrongOrNewPasswordIsInvalid"));
            }
        }

        /// <summary>
        /// Takes bytes uploaded earlier, found by their temp-file token, stores them as a new
        /// binary object, and points the user's ProfilePictureId at it.
        /// </summary>
        public async Task UpdateProfilePicture(UpdateProfilePictureInput input)
        {
            var userProfile = await GetCurrentUserAsync();
            var user = await UserManager.GetUserByIdAsync(AbpSession.UserId.Value);
            if (user == null)
            {
                throw new Exception("There is no current user!");
            }

            byte[] byteArray;
            // A user who already has a picture and sends no token keeps the current picture
            // unchanged.
            if (userProfile.ProfilePictureId != null && input.FileToken.IsNullOrWhiteSpace())
            {
                return;
            }

            else
            {
                // A null result means the token is unknown or its file is no longer in the
                // temp-file cache.
                byteArray = _tempFileCacheManager.GetFile(input.FileToken);
                if (byteArray == null)
                {
                    throw new UserFriendlyException(L("ProfilePicture_Change_Error"));
                }
            }

            // The object is saved under the session tenant, and its new Id is then linked to the
            // user.
            var storedFile = new BinaryObject(AbpSession.TenantId, byteArray);
            await _binaryObjectManager.SaveAsync(storedFile);

            userProfile.ProfilePictureId = storedFile.Id;
        }

        /// <summary>
        /// Open to anonymous callers; it returns the five password complexity settings as the
        /// setting manager resolves them for the current session.
        /// </summary>
        [AbpAllowAnonymous]
        public async Task<GetPasswordComplexitySettingOutput> GetPasswordComplexitySetting()
        {
            var setting = new PasswordComplexitySetting
            {
                RequireDigit = await SettingManager.GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireDigit),
                RequireLowercase = await SettingManager.GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireLowercase),
                RequireNonAlphanumeric = await SettingManager.GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireNonAlphanumeric),
                RequireUppercase = await SettingManager.GetSettingValueAsync<bool>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireUppercase),
                RequiredLength = await SettingManager.GetSettingValueAsync<int>(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequiredLength)
            };

            return new GetPasswordComplexitySettingOutput
            {
                Setting = setting
            };
        }

        [DisableAuditing]
        public async Task<GetProfilePictureOutput> GetProfilePicture()
        {
            // The factory returns a disposable wrapper; using disposes it once the content has
            // been read.
            using (var profileImageService = await _profileImageServiceFactory.Get(AbpSession.ToUserIdentifier()))
            {
                var profilePictureContent = await profileImageService.Object.GetProfilePictureContentForUser(AbpSession.ToUserIdentifier());

                return new GetProfilePictureOutput(profilePictureContent);
            }
        }

        [AbpAllowAnonymous]
        public async Task<GetProfilePictureOutput> GetProfilePictureByUserName(string username)
        {
            // An unknown username returns an empty result instead of an error.
            var user = await UserManager.FindByNameAsync(username);
            if (user == null)
            {
                return new GetProfilePictureOutput(null);
            }

            var userIdentifier = new UserIdentifier(user.TenantId, user.Id);
            using (var profileImageService = await _profileImageServiceFactory.Get(userIdentifier))
            {
                var profilePictureContent = await profileImageService.Object.GetProfilePictureContentForUser(userIdentifier);

                return new GetProfilePictureOutput(profilePictureContent);
            }
        }

        public async Task<GetProfilePictureOutput> GetFriendProfilePicture(GetFriendProfilePictureInput input)
        {
            var friendUserIdentifier = input.FriendUserIdentifier;
            // Only a friend's picture is returned; with no friendship record the content is empty.
            var friendship = await _friendshipManager.GetFriendshipOrNullAsync(AbpSession.ToUserIdentifier(), friendUserIdentifier);
            if (friendship == null)
            {
                return new GetProfilePictureOutput(null);
            }

            using (var profileImageService = await _profileImageServiceFactory.Get(friendUserIdentifier))
            {
                return new GetProfilePictureOutput(await profileImageService.Object.GetProfilePictureContentForUser(friendUserIdentifier));
            }
        }

        [AbpAllowAnonymous]
        public async Task<GetProfilePictureOutput> GetProfilePictureByUser(long userId)
       {
            // The given user id is paired with the caller's session tenant to form the identifier
            // that is looked up.
            var userIdentifier = new UserIdentifier(AbpSession.TenantId, userId);

            using (var profileImageService = await _profileImageServiceFactory.Get(userIdentifier))
            {
                var profilePictureContent = await profileImageService.Object.GetProfilePictureContentForUser(userIdentifier);

                return new GetProfilePictureOutput(profilePictureContent);
            }
        }

      

        public async Task ChangeLanguage(ChangeUserLanguageDto input)
        {
            // Stored as a per-user setting, so only this user's default language changes.
            await SettingManager.ChangeSettingForUserAsync(
                AbpSession.ToUserIdentifier(),
                LocalizationSettingNames.DefaultLanguage,
                input.LanguageName
            );

        }
        /// <summary>
        /// Loads a stored binary object by id and returns its raw bytes.
        /// </summary>
        private async Task<byte[]> GetImageAsByteArray(Guid profilePictureId)
        {
            var fileObject = await _binaryObjectManager.GetOrNullAsync(profilePictureId);
            return fileObject.Bytes;
        }

        /// <summary>
        /// Wraps the picture bytes in the output as a Base64 string.
        /// </summary>
        private async Task<GetProfilePictureOutput> GetProfilePictureById(Guid profilePictureId)
        {
            var bytes = await GetImageAsByteArray(profilePictureId);
            return new GetProfilePictureOutput(Convert.ToBase64String(bytes));
        }
    }
}
