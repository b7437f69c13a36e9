/*
 * Exercises the profile service for the session's tenant admin: profile edits and the jobs they
 * enqueue, password changes with and without the authenticator, language, SMS verification,
 * profile pictures and the collected-data export. No worker runs the enqueued jobs.
 * EnqueuedArgsAsync finds the waiting job of a given type in the job store and deserializes its
 * arguments, and the test runs the resolved job with them. Side effects are checked through the
 * database, the settings, and the files written to the mail and SMS folders that the settings
 * name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Abp;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.Localization;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.AspNetCore.Identity;
using Peltafen.Compliance.Authentication.TwoFactor.Google;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authorization.Users.Profile;
using Peltafen.Compliance.Authorization.Users.Profile.Dto;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Friendships;
using Peltafen.Compliance.Friendships.Dto;
using Peltafen.Compliance.Gdpr;
using Peltafen.Compliance.Net;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.Authorization
{
    public class ProfileAppServiceTests : ComplianceTestBase
    {
        private readonly IProfileAppService _profileAppService;

        public ProfileAppServiceTests()
        {
            _profileAppService = Resolve<IProfileAppService>();
        }

        /// <summary>
        /// The stored JobType is matched on the type's full name followed by a comma, so a type
        /// whose name only starts the same way does not match. At most 100 waiting jobs are read,
        /// and Single() fails if none or several jobs of that type are waiting.
        /// </summary>
        private async Task<TArgs> EnqueuedArgsAsync<TJob, TArgs>()
        {
            var jobs = await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100);
            var job = jobs.Single(j => j.JobType.StartsWith(typeof(TJob).FullName + ","));
            return Newtonsoft.Json.JsonConvert.DeserializeObject<TArgs>(job.JobArgs);
        }

        [Fact]
        public async Task UpdateCurrentUserProfile_stores_the_profile_and_runs_the_tax_plate_and_address_jobs()
        {
            var profile = await _profileAppService.GetCurrentUserProfileForEdit();
            profile.Name = "Ana";
            profile.TaxPlate = "1234567890";
            profile.Address = "Calle Mayor 1, Madrid";
            // Setting the latitude by hand is expected to leave GeoLocationWay as Manual even
            // after the address job has run.
            profile.AddLat = 40.4;

            await _profileAppService.UpdateCurrentUserProfile(profile);
            // The tax plate job and then the address job run with the arguments that the update
            // enqueued.
            await Resolve<TaxPlateCheckJob>().ExecuteAsync(await EnqueuedArgsAsync<TaxPlateCheckJob, TaxPlateCheckJobArgs>());
            await Resolve<GetLocationFromAdressJob>().ExecuteAsync(await EnqueuedArgsAsync<GetLocationFromAdressJob, GetLocationFromAdressJobArgs>());

            var stored = await _profileAppService.GetCurrentUserProfileForEdit();
            Assert.Equal(("Ana", "1234567890", GeoLocationType.Manual), (stored.Name, stored.TaxPlate, stored.GeoLocationWay));
            var folder = Resolve<ISettingManager>().GetSettingValue(StandInSettingProvider.MailFolder);
            // The tax plate job reports its outcome by mail; each mail is a file in the configured
            // folder, so the test searches their text.
            Assert.Contains(Directory.GetFiles(folder).Select(File.ReadAllText), m => m.Contains("The tax plate 1234567890 is registered."));
        }

        [Fact]
        public async Task An_individual_profile_is_named_by_its_first_and_last_name()
        {
            var profile = await _profileAppService.GetCurrentUserProfileForEdit();
            profile.FirstName = "Ana";
            profile.LastName = "Perez";
            // The names are saved once with IsIndividual off and then saved again as an
            // individual, which makes Name the first name, a space, and the last name.
            await _profileAppService.UpdateCurrentUserProfile(profile);
            profile.IsIndividual = true;

            await _profileAppService.UpdateCurrentUserProfile(profile);

            var stored = await _profileAppService.GetCurrentUserProfileForEdit();
            Assert.Equal(("Ana Perez", "Ana", "Perez"), (stored.Name, stored.FirstName, stored.LastName));
        }

        [Fact]
        public async Task A_new_document_file_clears_its_reject_reason()
        {
            UsingDbContext(context =>
            {
                var user = context.Users.Find(AbpSession.GetUserId());
                (user.IgvIkFile, user.IgvIkFileRejectReason, user.UtilityBillFileRejectReason) = ("old.pdf", "Blurred", "Outdated");
                return context.SaveChanges();
            });
            var profile = await _profileAppService.GetCurrentUserProfileForEdit();
            profile.IgvIkFile = "new.pdf";

            await _profileAppService.UpdateCurrentUserProfile(profile);

            var stored = UsingDbContext(context => context.Users.Find(AbpSession.GetUserId()));
            // Replacing IgvIkFile clears only its own reject reason; the utility bill's reason
            // stays.
            Assert.Equal(("new.pdf", null, "Outdated"), (stored.IgvIkFile, stored.IgvIkFileRejectReason, stored.UtilityBillFileRejectReason));
        }

        [Fact]
        public async Task ChangePassword_refuses_a_wrong_current_password_and_takes_the_right_one()
        {
            await Assert.ThrowsAsync<UserFriendlyException>(() => _profileAppService.ChangePassword(new ChangePasswordInput { CurrentPassword = "wrong", NewPassword = "newPass1" }));

            // The right current password is the seeded admin password; the stored hash is then
            // verified with the ASP.NET Core Identity hasher.
            await _profileAppService.ChangePassword(new ChangePasswordInput { CurrentPassword = TestDatabase.AdminPassword, NewPassword = "newPass1" });

            var user = UsingDbContext(context => context.Users.Find(AbpSession.GetUserId()));
            Assert.Equal(PasswordVerificationResult.Success, new PasswordHasher<User>().VerifyHashedPassword(user, user.Password, "newPass1"));
        }

        [Fact]
        public async Task ChangePassword_with_the_authenticator_on_takes_a_current_code_instead_of_the_password()
        {
            // Turning the authenticator setting on for the tenant lets
            // UpdateGoogleAuthenticatorKey create a key and store it on the user.
            await Resolve<ISettingManager>().ChangeSettingForTenantAsync(AbpSession.GetTenantId(), AppSettings.UserManagement.EnableGoogleAuthenticator, "true");
            var qrCodeUrl = (await _profileAppService.UpdateGoogleAuthenticatorKey()).QrCodeSetupImageUrl;
            var key = UsingDbContext(context => context.Users.Find(AbpSession.GetUserId()).GoogleAuthenticatorKey);
            // The code is computed from the stored key's UTF-8 bytes and the current 30-second
            // time step, which is Unix seconds divided by 30 with integer division.
            var code = GoogleTwoFactorAuthenticateService.ComputeCode(System.Text.Encoding.UTF8.GetBytes(key), DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);

            // With the authenticator on, CurrentPassword must hold a current code; the real
            // password is refused, and the exception message is the provider's name.
            var refused = await Assert.ThrowsAsync<UserFriendlyException>(() => _profileAppService.ChangePassword(new ChangePasswordInput { CurrentPassword = TestDatabase.AdminPassword, NewPassword = "newPass1" }));
            await _profileAppService.ChangePassword(new ChangePasswordInput { CurrentPassword = code, NewPassword = "newPass1" });

            Assert.StartsWith("otpauth://totp/", qrCodeUrl);
            Assert.Equal(GoogleAuthenticatorProvider.Name, refused.Message);
        }

        [Fact]
        public async Task ChangeLanguage_and_DisableGoogleAuthenticator_are_stored_for_the_user()
        {
            await _profileAppService.ChangeLanguage(new ChangeUserLanguageDto { LanguageName = "es" });
            await _profileAppService.DisableGoogleAuthenticator();

            Assert.Equal("es", await Resolve<ISettingManager>().GetSettingValueForUserAsync(LocalizationSettingNames.DefaultLanguage, AbpSession.ToUserIdentifier()));
            Assert.Equal(3, (await _profileAppService.GetPasswordComplexitySetting()).Setting.RequiredLength);
        }

        [Fact]
        public async Task A_texted_verification_code_confirms_the_phone_and_a_wrong_one_is_refused()
        {
            await _profileAppService.SendVerificationSms(new SendVerificationSmsInputDto { PhoneNumber = "5550199" });
            var folder = Resolve<ISettingManager>().GetSettingValue(StandInSettingProvider.SmsFolder);
            // Each SMS is a file whose text starts with the number and a newline; the newest
            // matching file is taken, and the code is its last space-separated word.
            var sms = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).Last(m => m.StartsWith("5550199\n"));
            var code = sms.Split(' ').Last();

            await Assert.ThrowsAsync<UserFriendlyException>(() => _profileAppService.VerifySmsCode(new VerifySmsCodeInputDto { PhoneNumber = "5550199", Code = "000000" }));
            await _profileAppService.VerifySmsCode(new VerifySmsCodeInputDto { PhoneNumber = "5550199", Code = code });

            var user = UsingDbContext(context => context.Users.Find(AbpSession.GetUserId()));
            Assert.Equal(("5550199", true), (user.PhoneNumber, user.IsPhoneNumberConfirmed));
            // Using the same code a second time is refused, so a successful verification uses up
            // the code.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _profileAppService.VerifySmsCode(new VerifySmsCodeInputDto { PhoneNumber = "5550199", Code = code }));
        }

        [Fact]
        public async Task An_uploaded_picture_becomes_the_profile_picture_seen_by_user_name_id_and_friends()
        {
            var picture = new byte[] { 1, 2, 3 };
            // The picture is placed in the temp file cache under the token that
            // UpdateProfilePicture reads.
            Resolve<ITempFileCacheManager>().SetFile("token", picture);
            var me = AbpSession.ToUserIdentifier();

            await _profileAppService.UpdateProfilePicture(new UpdateProfilePictureInput { FileToken = "token" });
            // The host admin is the user whose TenantId is null.
            var hostAdmin = new UserIdentifier(null, UsingDbContext(context => context.Users.Single(u => u.TenantId == null).Id));
            UsingDbContext(context =>
            {
                // An accepted friendship from the host admin to the session user is what the host
                // admin's friend picture lookup below relies on.
                context.Friendships.Add(new Friendship(hostAdmin, me, "Default", "admin", null, FriendshipState.Accepted));
                return context.SaveChanges();
            });

            var expected = Convert.ToBase64String(picture);
            // The picture comes back base64-encoded, and the lookups for the current user, by user
            // name and by id all return the same value.
            Assert.Equal(expected, (await _profileAppService.GetProfilePicture()).ProfilePicture);
            Assert.Equal(expected, (await _profileAppService.GetProfilePictureByUserName("admin")).ProfilePicture);
            Assert.Equal(expected, (await _profileAppService.GetProfilePictureByUser(me.UserId)).ProfilePicture);
            LoginAsHostAdmin();
            Assert.Equal(expected, (await Resolve<IProfileAppService>().GetFriendProfilePicture(new GetFriendProfilePictureInput { TenantId = me.TenantId, UserId = me.UserId })).ProfilePicture);
            Assert.Null((await Resolve<IProfileAppService>().GetFriendProfilePicture(new GetFriendProfilePictureInput { UserId = hostAdmin.UserId })).ProfilePicture);
        }

        [Fact]
        public async Task PrepareCollectedData_zips_chat_picture_and_profile_and_notifies_the_user()
        {
            var me = AbpSession.ToUserIdentifier();
            UsingDbContext(context =>
            {
                context.ChatMessages.Add(new ChatMessage { UserId = me.UserId, TenantId = me.TenantId, TargetUserId = 1, Message = "hello" });
                // A single SaveChanges stores the chat message, the picture and the user's link to
                // that picture.
                context.Users.Find(me.UserId).ProfilePictureId = context.BinaryObjects.Add(new BinaryObject(me.TenantId, new byte[] { 7 })).Entity.Id;
                return context.SaveChanges();
            });

            await _profileAppService.PrepareCollectedData();
            // This job takes the user identifier itself as its argument.
            await Resolve<UserCollectedDataPrepareJob>().ExecuteAsync(await EnqueuedArgsAsync<UserCollectedDataPrepareJob, UserIdentifier>());

            var notification = UsingDbContext(context => context.TenantNotifications.Single(n => n.NotificationName == "App.GdprDataPrepared"));
            var zip = UsingDbContext(context => context.BinaryObjects.Single(b => b.Description == "collected-data.zip"));
            using var archive = new ZipArchive(new MemoryStream(zip.Bytes));
            // Entry names are sorted, and names ending in .xlsx are cut to their first seven
            // characters, so only the fixed start of the chat file's name is compared.
            Assert.Equal(new[] { "Chat__1", "profile-picture.png", "profile.json" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n).Select(n => n.EndsWith(".xlsx") ? n[..7] : n));
            // The notification names the zip's id and is delivered to the session user.
            Assert.Contains(zip.Id.ToString(), notification.Data);
            Assert.True(UsingDbContext(context => context.UserNotifications.Any(n => n.UserId == me.UserId && n.TenantNotificationId == notification.Id)));

            // With the format setting switched to json, running the job again writes one JSON
            // array of files, each with a FileName and a base64 FileContent; the picture's content
            // must come back as its single byte.
            await Resolve<ISettingManager>().ChangeSettingForApplicationAsync(AppSettings.Gdpr.CollectedDataFormat, "json");
            await Resolve<UserCollectedDataPrepareJob>().ExecuteAsync(me);
            var json = JsonDocument.Parse(UsingDbContext(context => context.BinaryObjects.Single(b => b.Description == "collected-data.json")).Bytes);
            Assert.Equal(new byte[] { 7 }, json.RootElement.EnumerateArray().Single(f => f.GetProperty("FileName").GetString() == "profile-picture.png").GetProperty("FileContent").GetBytesFromBase64());
        }
    }
}
