/*
 * Notification payload for a finished agent operation: the user to notify and a success message.
 */
using Abp;

namespace Peltafen.Compliance.Agent.Notifications
{
    public class AgentOperationFinishedNotificationData
    {
        public UserIdentifier NotificationForUser { get; set; }

        public string SuccessMessageForUser { get; set; }
    }
}
