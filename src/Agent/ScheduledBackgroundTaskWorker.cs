/*
 * On each recurring tick, checks Clock.Now against the task's five-field schedule. On a match, it
 * looks up the tenant's admin in a tenant-scoped unit of work and enqueues the task under that
 * user. TenantId and Task must be set before DoWorkAsync runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Timing;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Enqueues a scheduled task for its tenant, as the tenant's admin, when the current minute matches its schedule.
    /// </summary>
    public class ScheduledBackgroundTaskWorker : IRecurringBackgroundWorker, ITransientDependency
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly UserManager _userManager;

        public ScheduledBackgroundTaskWorker(IUnitOfWorkManager unitOfWorkManager, UserManager userManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _userManager = userManager;
        }

        public int TenantId { get; set; }

        public ScheduledBackgroundTask Task { get; set; }

        public async Task DoWorkAsync()
        {
            // Matching ignores seconds, so every tick within a matching minute enqueues the task
            // again.
            if (!Matches(Task.ScheduleTime, Clock.Now))
            {
                return;
            }

            long userId;
            using (var uow = _unitOfWorkManager.Begin())
            using (_unitOfWorkManager.Current.SetTenantId(TenantId))
            {
                userId = (await _userManager.GetAdminAsync()).Id;
                await uow.CompleteAsync();
            }

            BackgroundTaskManager.Enqueue(TenantId, userId, Task.Task, Task.TaskArguments);
        }

        /// <summary>
        /// The fields are minute, hour, day, month and day of week, with Sunday as 0. Each field is
        /// either * or an exact number. For example, "30 2 * * 1" matches 02:30 on Mondays. A wrong
        /// field count returns false, and a non-numeric field that is reached throws
        /// FormatException.
        /// </summary>
        public static bool Matches(string schedule, DateTime time)
        {
            var fields = schedule.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var values = new[] { time.Minute, time.Hour, time.Day, time.Month, (int)time.DayOfWeek };

            return fields.Length == values.Length && fields.Select((field, i) => field == "*" || int.Parse(field) == values[i]).All(match => match);
        }
    }
}
