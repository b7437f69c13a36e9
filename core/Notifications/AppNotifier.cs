using System;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Localization;
using Abp.Notifications;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Notifications
{
    public class AppNotifier : IAppNotifier, ITransientDependency
    {
        private readonly INotificationPublisher _notificationPublisher;

        public AppNotifier(INotificationPublisher notificationPublisher)
        {
            _notificationPublisher = notificationPublisher;
        }

        public Task GdprDataPrepared(UserIdentifier user, Guid binaryObjectId)
        {
            var data = new LocalizableMessageNotificationData(new LocalizableString("GdprDataPreparedNotificationMessage", ComplianceConsts.LocalizationSourceName));
            data["binaryObjectId"] = binaryObjectId;
            return _notificationPublisher.PublishAsync(AppNotificationNames.GdprDataPrepared, data, userIds: new[] { user });
        }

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
            return _notificationPublisher.PublishAsync("App.WelcomeToTheApplication", data, userIds: new[] { user.ToUserIdentifier() }, severity: NotificationSeverity.Success);
        }
    }
}
