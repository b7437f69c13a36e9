/*
 * Registers notification definitions with ABP when its notification system starts, giving three of
 * the AppNotificationNames a localized display name. Names not added here can still be published,
 * but they are not listed among the definitions.
 */
using Abp.Localization;
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications
{
    public class AppNotificationProvider : NotificationProvider
    {
        public override void SetNotifications(INotificationDefinitionContext context)
        {
            context.Manager.Add(new NotificationDefinition(AppNotificationNames.GdprDataPrepared, displayName: L("GdprDataPreparedNotificationDefinition")));
            context.Manager.Add(new NotificationDefinition(AppNotificationNames.DownloadInvalidImportUsers, displayName: L("DownloadInvalidImportUsersNotificationDefinition")));
            context.Manager.Add(new NotificationDefinition(AppNotificationNames.WorkerNotification, displayName: L("WorkerNotificationDefinition")));
        }

        /// <summary>
        /// Wraps a key in the application's own localization source; the text is looked up later,
        /// when it is displayed.
        /// </summary>
        private static ILocalizableString L(string name)
        {
            return new LocalizableString(name, ComplianceConsts.LocalizationSourceName);
        }
    }
}
