/*
 * Holds read-only references to the notification definition, user notification and notification
 * subscription managers for the notification service.
 */
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications
{
    public partial class NotificationAppService
    {
        private readonly INotificationDefinitionManager _notificationDefinitionManager;
        private readonly IUserNotificationManager _userNotificationManager;
        private readonly INotificationSubscriptionManager _notificationSubscriptionManager;
    }
}
