/*
 * Name, DisplayName and Description are mapped from a NotificationDefinition. The definition has
 * no IsSubscribed, so the mapping leaves it false.
 */
using Abp.AutoMapper;
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications.Dto
{
    [AutoMapFrom(typeof(NotificationDefinition))]
    public class NotificationSubscriptionWithDisplayNameDto : NotificationSubscriptionDto
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }
    }
}
