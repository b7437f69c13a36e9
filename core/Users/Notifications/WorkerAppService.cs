/*
 * Turns a worker's notification into a published app notification. The target user id arrives as
 * text, is parsed, and is then checked against the user repository. The message and subject are
 * then wrapped into one notification data object and published under the worker-notification name
 * to that single user. Each failure surfaces as a ValidationException carrying an HTTP status.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Abp.Notifications;
using Microsoft.AspNetCore.Http;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Notifications.Dto;

namespace Peltafen.Compliance.Users.Notifications
{
    /// <summary>
    /// Publishes a worker's message as a notification to the user whose id it names, in whatever tenant that
    /// user is.
    /// </summary>
    public class WorkerAppService : ApplicationService, IWorkerAppService
    {
        private readonly IRepository<User, long> _userRepository;
        private readonly INotificationPublisher _notificationPublisher;

        public WorkerAppService(IRepository<User, long> userRepository, INotificationPublisher notificationPublisher)
        {
            _userRepository = userRepository;
            _notificationPublisher = notificationPublisher;
            // L looks its keys up in this source, so it must be set before the method below
            // localizes its error messages.
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }

        public async Task PushNotificationToWorkerAsync(WorkerNotificationData notification)
        {
            // A null, empty or non-numeric User, for example "abc", fails to parse and gives 400;
            // "42" parses to user id 42.
            if (!long.TryParse(notification.User, out var userId))
            {
                throw new ValidationException(StatusCodes.Status400BadRequest, L("WorkerNotificationUserIsNotAnId"));
            }

            // An id that matches no user gives 404, so nothing is published to a missing
            // recipient.
            var user = await _userRepository.FirstOrDefaultAsync(userId)
                ?? throw new ValidationException(StatusCodes.Status404NotFound, L("WorkerNotificationUserNotFound"));

            var data = new MessageNotificationData(notification.Message);
            // The subject travels as an extra "subject" key next to the message in the same data
            // object.
            data["subject"] = notification.Subject;
            await _notificationPublisher.PublishAsync(AppNotificationNames.WorkerNotification, data, userIds: new[] { user.ToUserIdentifier() });
        }
    }
}
