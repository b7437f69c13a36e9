/*
 * Builds notification payloads and hands each one to ABP's publisher, aimed at a single user.
 * Localized messages go out as keys into the application's localization source. NotifyOf instead
 * sends a plain message plus files, and first stores each file's content in the temp file cache so
 * the receiver can fetch it by token. Registered as transient, so every resolve gets a new
 * instance that shares the injected publisher and cache.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Localization;
using Abp.Notifications;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Notifications
{
    public class AppNotifier : IAppNotifier, ITransientDependency
    {
        private readonly INotificationPublisher _notificationPublisher;
        private readonly ITempFileCacheManager _tempFileCacheManager;

        public AppNotifier(INotificationPublisher notificationPublisher, ITempFileCacheManager tempFileCacheManager)
        {
            _notificationPublisher = notificationPublisher;
            _tempFileCacheManager = tempFileCacheManager;
        }

        public Task GdprDataPrepared(UserIdentifier user, Guid binaryObjectId)
        {
            var data = new LocalizableMessageNotificationData(new LocalizableString("GdprDataPreparedNotificationMessage", ComplianceConsts.LocalizationSourceName));
            // The receiver gets only the id of the prepared binary object, never its content.
            data["binaryObjectId"] = binaryObjectId;
            return _notificationPublisher.PublishAsync(AppNotificationNames.GdprDataPrepared, data, userIds: new[] { user });
        }

        /// <summary>
        /// Only the file's token, type and name are sent. Unlike NotifyOf, nothing is written to
        /// the temp file cache here.
        /// </summary>
        public Task SomeUsersCouldntBeImported(UserIdentifier user, FileDto file)
        {
            var data = new LocalizableMessageNotificationData(new LocalizableString("ClickToSeeInvalidUsers", ComplianceConsts.LocalizationSourceName));
            data["fileToken"] = file.FileToken;
            data["fileType"] = file.FileType;
            data["fileName"] = file.FileName;
            return _notificationPublisher.PublishAsync(AppNotificationNames.DownloadInvalidImportUsers, data, userIds: new[] { user }, severity: NotificationSeverity.Warn);
        }

        public Task WelcomeToTheApplicationAsync(User user)
        {
            var data = new LocalizableMessageNotificationData(new LocalizableString("WelcomeToTheApplicationNotificationMessage", ComplianceConsts.LocalizationSourceName));
            // Published with Success severity under a literal name that has no
            // AppNotificationNames constant, so a rename has to be made here by hand.
            return _notificationPublisher.PublishAsync("App.WelcomeToTheApplication", data, userIds: new[] { user.ToUserIdentifier() }, severity: NotificationSeverity.Success);
        }

        /// <summary>
        /// Tells the user of something the given users did; the files go into the temp file cache, to be downloaded by their tokens.
        /// </summary>
        public Task NotifyOf(UserIdentifier[] from, string notificationName, UserIdentifier user, string message, FileDto[] files)
        {
            var data = new MessageNotificationData(message);
            data["from"] = from.Select(f => f.ToUserIdentifierString()).ToArray();
            // ToArray forces the lambda to run now, so every file is cached before publishing. A
            // null files or from array throws ArgumentNullException before anything is published.
            data["files"] = files.Select(file =>
            {
                // A file without a token gets a new GUID in "N" form (32 hex digits, no hyphens),
                // and that GUID becomes its cache key.
                var fileToken = file.FileToken ?? Guid.NewGuid().ToString("N");
                _tempFileCacheManager.SetFile(fileToken, file.FileContent);
                return new { fileName = file.FileName, fileType = file.FileType, fileToken };
            }).ToArray();
            return _notificationPublisher.PublishAsync(notificationName, data, userIds: new[] { user });
        }
    }
}
