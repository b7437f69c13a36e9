/*
 * Authorized endpoints for the signed-in user's notification inbox and notification preferences,
 * built on ABP's user notification, definition and subscription managers. Every call acts on the
 * identity from the session: list-style calls use the full user identifier, and
 * single-notification calls use the session's tenant id and the notification id. The inbox calls
 * page through notifications, mark them as read and delete them. The settings calls merge the
 * available definitions with the user's current subscriptions and the ReceiveNotifications
 * setting, and write the user's choices back.
 */
using Abp.Application.Services.Dto;
using Microsoft.AspNetCore.Mvc;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Notifications;
using Abp.Runtime.Session;
using Abp.UI;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Notifications.Dto;
using System;
using System.Collections.Generic;

namespace Peltafen.Compliance.Notifications
{
    [AbpAuthorize]
    public partial class NotificationAppService : ComplianceAppServiceBase, INotificationAppService
    {
        /// <summary>
        /// Keeps the three managers that every method below goes through.
        /// </summary>
        public NotificationAppService(
            INotificationDefinitionManager notificationDefinitionManager,
            IUserNotificationManager userNotificationManager,
            INotificationSubscriptionManager notificationSubscriptionManager)
        {
            _notificationDefinitionManager = notificationDefinitionManager;
            _userNotificationManager = userNotificationManager;
            _notificationSubscriptionManager = notificationSubscriptionManager;
        }

        [DisableAuditing]
        public async Task<GetNotificationsOutput> GetUserNotifications(GetUserNotificationsInput input)
        {
            // The total follows the requested state, but the unread count always counts unread
            // ones; with State set to Read, totalCount counts read notifications while unreadCount
            // still reports the unread ones.
            var totalCount = await _userNotificationManager.GetUserNotificationCountAsync(
                AbpSession.ToUserIdentifier(),
                input.State
            );

            var unreadCount = await _userNotificationManager.GetUserNotificationCountAsync(
                AbpSession.ToUserIdentifier(),
                UserNotificationState.Unread
            );

            // This is only one page: with SkipCount 20 and MaxResultCount 10 it holds items 21 to
            // 30, while totalCount still covers every match.
            var notifications = await _userNotificationManager.GetUserNotificationsAsync(
                AbpSession.ToUserIdentifier(),
                input.State,
                input.SkipCount,
                input.MaxResultCount
            );

            return new GetNotificationsOutput(
                totalCount: totalCount,
                unreadCount: unreadCount,
                items: notifications
            );
        }

        public async Task SetAllNotificationsAsRead()
        {
            await _userNotificationManager.UpdateAllUserNotificationStatesAsync(AbpSession.ToUserIdentifier(), UserNotificationState.Read);
        }

        public async Task SetNotificationAsRead(EntityDto<Guid> input)
        {
            // The lookup comes first so that an unknown id gets the localized message before any
            // state change is attempted.
            var userNotification = await _userNotificationManager.GetUserNotificationAsync(AbpSession.TenantId, input.Id);
            if (userNotification == null)
            {
                throw new UserFriendlyException(L("CouldNotFindNotificationMessage"));
            }

            await _userNotificationManager.UpdateUserNotificationStateAsync(AbpSession.TenantId, input.Id, UserNotificationState.Read);
        }

        public async Task<GetNotificationSettingsOutput> GetNotificationSettings()
        {
            var output = new GetNotificationSettingsOutput();
            var notifications = (await _notificationDefinitionManager
                .GetAllAvailableAsync(AbpSession.ToUserIdentifier()))
                .Where(nd => !nd.Name.Contains("Worker"));
            // Only the names are kept, since a definition counts as subscribed when a subscription
            // has exactly its name.
            var subscribedNotifications = (await _notificationSubscriptionManager.GetSubscribedNotificationsAsync(AbpSession.ToUserIdentifier()))
                .Select(ns => ns.NotificationName).ToList();

            output.Notifications = ObjectMapper.Map<List<NotificationSubscriptionWithDisplayNameDto>>(notifications);
            output.Notifications.ForEach(n => n.IsSubscribed = subscribedNotifications.Contains(n.Name));

            // Read for the current session, so the page shows the value the user would receive
            // under.
            output.ReceiveNotifications = await SettingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.Notification.ReceiveNotifications);
            return output;
        }

        public async Task UpdateNotificationSettings(UpdateNotificationSettingsInput input)
        {
            // Stored as the bool's text, "True" or "False", and written before the subscription
            // loop, so it is already saved if a later subscribe call throws.
            await SettingManager.ChangeSettingForUserAsync(AbpSession.ToUserIdentifier(), AppSettings.UserManagement.Notification.ReceiveNotifications, input.ReceiveNotifications.ToString());
            // Each entry is applied on its own, so notifications missing from the list keep their
            // current subscription; the list must not be null.
            foreach (var notification in input.Notifications)
            {
                if (notification.IsSubscribed)
                {
                    await _notificationSubscriptionManager.SubscribeAsync(AbpSession.ToUserIdentifier(), notification.Name);
                }
                else
                {
                    await _notificationSubscriptionManager.UnsubscribeAsync(AbpSession.ToUserIdentifier(), notification.Name);
                }
            }
        }

        public async Task DeleteNotification(EntityDto<Guid> input)
        {
            // The same existence check as in SetNotificationAsRead, so deleting an unknown id gets
            // the localized message.
            var userNotification = await _userNotificationManager.GetUserNotificationAsync(AbpSession.TenantId, input.Id);
            if (userNotification == null)
            {
                throw new UserFriendlyException(L("CouldNotFindNotificationMessage"));
            }

            await _userNotificationManager.DeleteUserNotificationAsync(AbpSession.TenantId, input.Id);
        }

        public async Task DeleteAllUserNotifications(DeleteAllUserNotificationsInput input)
        {
            // The state and date bounds go to the manager unchanged; this method applies no
            // defaults.
            await _userNotificationManager.DeleteAllUserNotificationsAsync(AbpSession.ToUserIdentifier(), input.State, input.StartDate, input.EndDate);
        }
    }
}
