/*
 * One page of user notifications. TotalCount covers all matches, while UnreadCount is passed in
 * separately rather than counted from Items, which may hold only a partial page.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.Notifications;

namespace Peltafen.Compliance.Notifications.Dto
{
    public class GetNotificationsOutput : PagedResultDto<UserNotification>
    {
        public GetNotificationsOutput(int totalCount, int unreadCount, List<UserNotification> items)
            : base(totalCount, items)
        {
            UnreadCount = unreadCount;
        }

        public int UnreadCount { get; set; }
    }
}
