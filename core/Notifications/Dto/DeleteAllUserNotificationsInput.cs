/*
 * Optional filters on notification state and a date range. All three are nullable, so any of them
 * may be left out.
 */
using System;
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications.Dto
{
    public class DeleteAllUserNotificationsInput
    {
        public UserNotificationState? State { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
