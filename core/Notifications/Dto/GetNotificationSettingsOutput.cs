/*
 * A user's global receive switch, plus each notification's subscription state with its display
 * text.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Notifications.Dto
{
    public class GetNotificationSettingsOutput
    {
        public bool ReceiveNotifications { get; set; }

        public List<NotificationSubscriptionWithDisplayNameDto> Notifications { get; set; }
    }
}
