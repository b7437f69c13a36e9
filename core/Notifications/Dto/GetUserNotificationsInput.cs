/*
 * Paging (skip and max count) plus an optional read-state filter.
 */
using Abp.Application.Services.Dto;
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications.Dto
{
    public class GetUserNotificationsInput : PagedResultRequestDto
    {
        public UserNotificationState? State { get; set; }
    }
}
