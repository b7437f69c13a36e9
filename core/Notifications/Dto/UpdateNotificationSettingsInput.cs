/*
 * The global receive switch and the subscription flag to store for each named notification.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Notifications.Dto
{
    public class UpdateNotificationSettingsInput
    {
        public bool ReceiveNotifications { get; set; }

        public List<NotificationSubscriptionDto> Notifications { get; set; }
    }
}
