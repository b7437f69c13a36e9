/*
 * Application-service contract for the current user's notification inbox and subscription
 * settings. Notification ids are Guids, which is why single-item calls take EntityDto<Guid>.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Notifications.Dto;

namespace Peltafen.Compliance.Notifications
{
    public interface INotificationAppService : IApplicationService
    {
        Task<GetNotificationsOutput> GetUserNotifications(GetUserNotificationsInput input);

        Task SetAllNotificationsAsRead();

        Task SetNotificationAsRead(EntityDto<Guid> input);

        Task<GetNotificationSettingsOutput> GetNotificationSettings();

        Task UpdateNotificationSettings(UpdateNotificationSettingsInput input);

        Task DeleteNotification(EntityDto<Guid> input);

        /// <summary>
        /// The filters come from DeleteAllUserNotificationsInput, whose fields are all optional.
        /// </summary>
        Task DeleteAllUserNotifications(DeleteAllUserNotificationsInput input);
    }
}
