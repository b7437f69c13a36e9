/*
 * A notification name and whether the user subscribes to it.
 */
namespace Peltafen.Compliance.Notifications.Dto
{
    public class NotificationSubscriptionDto
    {
        public string Name { get; set; }

        public bool IsSubscribed { get; set; }
    }
}
