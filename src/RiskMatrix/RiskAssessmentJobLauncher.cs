/*
 * Schedules, unschedules and enqueues the batch and single-entity risk assessment jobs, writing
 * every argument as a string under the name constants that those jobs read back. A recurring
 * schedule is keyed by the configuration's RecurringTaskId, which is also what removes it.
 */
using Abp.Dependency;
using Abp.MultiTenancy;
using System;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Host)]
    public partial class RiskAssessmentJobLauncher : AgentJobLauncherBase, ITransientDependency
    {
        public RiskAssessmentJobLauncher()
        { }

        public static void ScheduleJob(int tenantId, long userId, RiskAssessmentBatchConfig config)
        {
            // ScheduleTime is a five-field minute, hour, day-of-month, month, weekday string: Hour
            // 02:30 and DayOfMonth 15 give '30 2 15 * *', a run on the 15th of every month.
            var job = new RiskAssessmentBackgroundTask
            {
                Task = RiskAssessmentAsyncBackgroundJob.TaskName,
                Id = config.RecurringTaskId.AsGuid().ToString(),
                TaskArguments = new JobArgs
                {
                    {RiskAssessmentAsyncBackgroundJob.ConfigurationIdArgName, config.Id.ToString() },
                },
                ScheduleTime = $"{config.Hour.Minutes} {config.Hour.Hours} {config.DayOfMonth} * *",
                ShowInRecurrentTasksList = true,
                RealExecutionTime = $"{config.DayOfMonth:DayOfWeek} {config.Hour:hh\\:mm}"
            };
            BackgroundTaskManager.ScheduleSegmentedTask(tenantId, job);
        }

        public static void UnscheduleJob(int tenantId, RiskAssessmentBatchConfig config)
        {
            // Removal uses the same RecurringTaskId Guid that scheduling put into the task Id.
            BackgroundTaskManager.UnscheduleBackgroundTask(tenantId, config.RecurringTaskId.AsGuid());
        }

        /// <summary>
        /// Delegates with 'RA-' plus the configuration id, so configuration 7 gives 'RA-7'.
        /// </summary>
        public void LaunchBackgroundJob(int tenantId, long userId, RiskAssessmentBatchConfig config)
            => LaunchBackgroundJob(tenantId, userId, $"RA-{config.Id}", config.Id);

        /// <summary>
        /// Queues one immediate run of the batch job, carrying only the configuration id.
        /// </summary>
        public void LaunchBackgroundJob(int tenantId, long userId, string recurringJobId, long configurationId)
        {
            var jobArgs = new JobArgs
            {
                {RiskAssessmentAsyncBackgroundJob.ConfigurationIdArgName, configurationId.ToString() },
            };

            BackgroundTaskManager.Enqueue(tenantId, userId, RiskAssessmentAsyncBackgroundJob.TaskName, jobArgs);
            Logger.Debug("Recurring job has been enqueued");
        }

        public void LaunchEntityBackgroundJob(int tenantId, long userId, 
            long matrixId, long entityId, bool notRegisterIfEqualsToLast = false, bool emitSuccessNotification = false)
        {
            // Both ids must lie between 1 and long.MaxValue before anything is queued; the two
            // flags are stored as bool.ToString, 'True' or 'False'.
            var jobArgs = new JobArgs
            {
                {EntityRiskAssessmentAsyncBackgroundJob.MatrixIdArgName, matrixId.NotNull().Range(1, long.MaxValue).ToString() },
                {EntityRiskAssessmentAsyncBackgroundJob.EntityIdArgName, entityId.NotNull().Range(1, long.MaxValue).ToString() },
                {EntityRiskAssessmentAsyncBackgroundJob.NotRegisterIfEqualsToLastArgName, notRegisterIfEqualsToLast.ToString() },
                {EntityRiskAssessmentAsyncBackgroundJob.EmitSuccessNotificationArgName, emitSuccessNotification.ToString() }
            };

            BackgroundTaskManager.Enqueue(tenantId, userId, EntityRiskAssessmentAsyncBackgroundJob.TaskName, jobArgs);
            Logger.Debug("Recurring job has been enqueued");
        }

    }
}
