/*
 * Application-service contract that pushes a worker's notification to one user; WorkerAppService
 * implements it.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Notifications.Dto;

namespace Peltafen.Compliance.Users.Notifications
{
    public interface IWorkerAppService : IApplicationService
    {
        Task PushNotificationToWorkerAsync(WorkerNotificationData notification);
    }
}
