using System;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// The recurring jobs of the tenants, known by their job id (a Guid).
    /// </summary>
    public static class BackgroundJobSchedule
    {
        public static Task UnscheduleJobAsync(int tenantId, string jobId)
        {
            BackgroundTaskManager.UnscheduleBackgroundTask(tenantId, Guid.Parse(jobId));
            return Task.CompletedTask;
        }
    }
}
