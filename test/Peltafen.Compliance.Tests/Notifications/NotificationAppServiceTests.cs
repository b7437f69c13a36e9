/*
 * Tests the current user's notifications, using worker notifications from the internal API as the
 * way to create them. SendWorkerNotificationAsync posts one addressed by user id. PublishAsync
 * sends one per message to the signed-in user and returns the ids of all that user's
 * notifications. The facts then mark them as read, delete them, or change settings, and read the
 * list back through GetUserNotifications, checking totals and unread counts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Notifications;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Controllers;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Notifications.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.Notifications
{
    public class NotificationAppServiceTests : ComplianceTestBase
    {
        private readonly INotificationAppService _notificationAppService;

        public NotificationAppServiceTests()
        {
            _notificationAppService = Resolve<INotificationAppService>();
        }

        /// <summary>
        /// The user is passed as a string id. The subject is always "Import", which is later read
        /// back under the "subject" key.
        /// </summary>
        private Task<IActionResult> SendWorkerNotificationAsync(string user, string message)
        {
            return Resolve<InternalNotificationApiApplicationService>().SendWorkerNotifications(new WorkerNotificationData { User = user, Subject = "Import", Message = message });
        }

        private async Task<Guid[]> PublishAsync(params string[] messages)
        {
            foreach (var message in messages)
            {
                await SendWorkerNotificationAsync(AbpSession.GetUserId().ToString(), message);
            }

            // The ids come in the order GetUserNotifications returns them, not the order they were
            // sent, so the facts use them only as distinct notifications.
            return (await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput())).Items.Select(n => n.Id).ToArray();
        }

        [Fact]
        public async Task A_worker_notification_reaches_the_user_by_id_and_an_unknown_user_is_answered_404()
        {
            var sent = await SendWorkerNotificationAsync(AbpSession.GetUserId().ToString(), "The import finished");
            // No user has id 999999, so this call gets the not-found answer instead of an
            // exception.
            var unknown = await SendWorkerNotificationAsync("999999", "x");

            var output = await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput());

            Assert.IsType<OkResult>(sent);
            Assert.Equal(404, Assert.IsType<JsonResult>(unknown).StatusCode);
            var error = Assert.IsType<ErrorResponseDto>(((JsonResult)unknown).Value).Error;
            // The error message also appears as the only validation error.
            Assert.Equal(("[Worker notification user not found]", error.Message), (error.Message, error.ValidationErrors.Single()));
            var notification = Assert.Single(output.Items).Notification;
            // Only the delivered notification is listed: one in total and one unread.
            Assert.Equal((1, 1, AppNotificationNames.WorkerNotification), (output.TotalCount, output.UnreadCount, notification.NotificationName));
            Assert.Equal(("The import finished", "Import"), (((MessageNotificationData)notification.Data).Message, notification.Data["subject"]));
        }

        [Fact]
        public async Task Notifications_are_set_read_one_and_all()
        {
            var ids = await PublishAsync("a", "b", "c");

            await _notificationAppService.SetNotificationAsRead(new EntityDto<Guid>(ids[0]));
            var afterOne = await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput { State = UserNotificationState.Unread });
            await _notificationAppService.SetAllNotificationsAsRead();

            // After one is read, the unread filter returns the other two, and both the total and
            // the unread count are 2.
            Assert.Equal((2, 2), (afterOne.TotalCount, afterOne.UnreadCount));
            Assert.DoesNotContain(afterOne.Items, n => n.Id == ids[0]);
            // After SetAllNotificationsAsRead, the unfiltered list has no unread notifications
            // left.
            Assert.Equal(0, (await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput())).UnreadCount);
        }

        [Fact]
        public async Task Notifications_are_deleted_one_and_all_of_a_state_and_a_missing_one_is_refused()
        {
            var ids = await PublishAsync("a", "b", "c");
            await _notificationAppService.SetNotificationAsRead(new EntityDto<Guid>(ids[1]));

            await _notificationAppService.DeleteNotification(new EntityDto<Guid>(ids[0]));
            // Deleting the same id a second time throws, because the notification is already gone.
            var missing = await Assert.ThrowsAsync<UserFriendlyException>(() => _notificationAppService.DeleteNotification(new EntityDto<Guid>(ids[0])));
            // Deleting by the Unread state removes the one remaining unread notification, leaving
            // only the one marked read.
            await _notificationAppService.DeleteAllUserNotifications(new DeleteAllUserNotificationsInput { State = UserNotificationState.Unread });

            Assert.Equal("Could not find the notification.", missing.Message);
            Assert.Equal(new[] { ids[1] }, (await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput())).Items.Select(n => n.Id));
        }

        [Fact]
        public async Task Settings_hide_worker_notifications_keep_subscriptions_and_a_user_not_receiving_gets_none()
        {
            // Receiving is turned off, and the GDPR notification is subscribed to.
            await _notificationAppService.UpdateNotificationSettings(new UpdateNotificationSettingsInput
            {
                ReceiveNotifications = false,
                Notifications = new() { new NotificationSubscriptionDto { Name = AppNotificationNames.GdprDataPrepared, IsSubscribed = true } }
            });

            var settings = await _notificationAppService.GetNotificationSettings();
            await SendWorkerNotificationAsync(AbpSession.GetUserId().ToString(), "not delivered");

            Assert.False(settings.ReceiveNotifications);
            // Only these two notification names are offered, in this order. The worker
            // notification is not among them, and the unsubscribed one reports false.
            Assert.Equal(new[] { (AppNotificationNames.GdprDataPrepared, "Your collected data is ready", true), (AppNotificationNames.DownloadInvalidImportUsers, "Users that could not be imported", false) },
                settings.Notifications.Select(n => (n.Name, n.DisplayName, n.IsSubscribed)));
            // With receiving turned off, the worker notification sent afterwards never reaches the
            // user.
            Assert.Equal(0, (await _notificationAppService.GetUserNotifications(new GetUserNotificationsInput())).TotalCount);
        }
    }
}
