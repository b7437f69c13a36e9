/*
 * Adds a constructor that also takes the worker app service. It hands the notification publisher
 * to the class's other constructor and keeps the worker in a read-only field.
 */
using Abp.Notifications;
using Peltafen.Compliance.Users.Notifications;

namespace Peltafen.Compliance.Notifications
{
    public partial class InternalNotificationApiApplicationService
    {
        private readonly IWorkerAppService _workerAppService;

        public InternalNotificationApiApplicationService(INotificationPublisher notificationPublisher, IWorkerAppService workerAppService)
            : this(notificationPublisher)
        {
            _workerAppService = workerAppService;
        }
    }
}
