/*
 * Tracks each run of an agent background job in its TaskStatus row and notifies its user. RunAsync
 * takes the tenant, execution and user ids from JobArgs into fields that the later steps share. It
 * aborts a run that was cancelled while queued. Otherwise it marks the run executing, times the
 * job body and records the outcome with its duration. The notification helpers publish an in-app
 * message within the user's tenant and dispatch the same text as a worker notification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.EntityFrameworkCore;
using Abp.Notifications;
using Abp.Threading;
using Peltafen.Compliance.Agent.Notifications;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Notifications.Dto;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// An agent job's run, recorded in its TaskStatus row, and the notices to its user.
    /// </summary>
    public abstract partial class AgentAsyncBackgroundJobBase<TArgs> : IAgentJob
    {
        protected AgentAsyncBackgroundJobBase()
        {
            // Lets L resolve keys such as AgentOperationFinished and AgentOperationFaulted from
            // the compliance source.
            LocalizationSourceName = ComplianceConsts.LocalizationSourceName;
        }

        public INotificationPublisher NotificationPublisher { get; set; }

        /// <summary>
        /// A run of an execution made at enqueue time (JobArgs with tenant and execution id) is
        /// recorded: not run but aborted when cancelled while enqueued, then executing, and at its
        /// end finished, faulted or, when cancelled meanwhile, aborted, with its duration.
        /// </summary>
        async Task IAgentJob.RunAsync(object args, Func<Task> execute)
        {
            // Without JobArgs, a tenant or an execution id there is no row to track, so the job
            // body runs with no status, timing or cancellation check.
            if (args is not JobArgs jobArgs || jobArgs.TenantId == null || jobArgs.ExecutionId == null)
            {
                await execute();
                return;
            }

            _tenantId = jobArgs.TenantId.Value;
            _executionId = jobArgs.ExecutionId;
            // A missing UserId becomes user 0. EndExecutionAsync reads these fields later, so they
            // hold the ids of this instance's latest run.
            _userIdentifier = new UserIdentifier(_tenantId, jobArgs.UserId ?? 0);
            // GetTenant needs a unit of work, which is completed here before the job body starts.
            using (var uow = UnitOfWorkManager.Begin())
            {
                _tenant = GetTenant(_tenantId);
                await uow.CompleteAsync();
            }

            // A cancellation requested while the job was queued ends the row as Aborted and the
            // body never runs; AbortedBeforeStartAsync lets a subclass clean up.
            if (await StatusService.IsCancellationRequestedAsync(_tenantId, _executionId))
            {
                await StatusService.SetExecutionEndAsync(_tenantId, _executionId, TaskState.Aborted);
                await AbortedBeforeStartAsync(jobArgs);
                return;
            }

            await StatusService.SetExecutionExecutingAsync(_tenantId, _executionId);
            // The stopwatch starts after the row is marked executing, so DurationMS covers only
            // the job body.
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await execute();
            }
            catch (Exception exception)
            {
                // The exception message becomes the status text, and rethrowing keeps the failure
                // visible to whatever runs the job.
                await EndExecutionAsync(TaskState.Faulted, exception.Message, stopwatch);
                throw;
            }

            // Cancellation is checked again after a normal return. A body that finished after
            // cancellation was requested is recorded as Aborted, and its Percentage is not set to
            // 100.
            var cancelled = await StatusService.IsCancellationRequestedAsync(_tenantId, _executionId);
            await EndExecutionAsync(cancelled ? TaskState.Aborted : TaskState.Finished, null, stopwatch);
        }

        /// <summary>
        /// What a job leaves behind when it is cancelled before it runs.
        /// </summary>
        protected virtual Task AbortedBeforeStartAsync(JobArgs args)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the row with its state and text, then writes the remaining properties as text for
        /// SetTaskStatusProperties to convert. A run of 1534 ms stores DurationMS "1534", and only
        /// a Finished run also gets Percentage "100".
        /// </summary>
        private async Task EndExecutionAsync(TaskState state, string statusText, Stopwatch stopwatch)
        {
            await StatusService.SetExecutionEndAsync(_tenantId, _executionId, state, statusText);
            var values = new List<KeyValuePair<string, string>>
            {
                new(nameof(TaskStatus.DurationMS), stopwatch.ElapsedMilliseconds.ToString())
            };
            if (state == TaskState.Finished)
            {
                values.Add(new(nameof(TaskStatus.Percentage), "100"));
            }

            StatusService.SetTaskStatusProperties(_tenantId, _executionId, values);
        }

        /// <summary>
        /// Only builds the success data; nothing is published here.
        /// </summary>
        public virtual AgentOperationFinishedNotificationData ExecuteSuccessNotification(JobArgs args, string message)
        {
            return new AgentOperationFinishedNotificationData
            {
                NotificationForUser = new UserIdentifier(args.TenantId, args.UserId ?? 0),
                SuccessMessageForUser = message
            };
        }

        public virtual void PublishFinishedNotification(UserIdentifier user, string message, JobArgs args)
        {
            // Blocks the caller until both the notification and the dispatch complete.
            AsyncHelper.RunSync(() => NotifyAsync(AppNotificationNames.AgentOperationFinished, user, L("AgentOperationFinished"), message, NotificationSeverity.Success));
        }

        public virtual Task PublishFaultedNotification(JobArgs args, Exception exception)
        {
            return NotifyAsync(AppNotificationNames.AgentOperationFaulted, new UserIdentifier(args.TenantId, args.UserId ?? 0), L("AgentOperationFaulted"), exception.Message, NotificationSeverity.Error);
        }

        /// <summary>
        /// A notification to the user, and the same message by e-mail.
        /// </summary>
        private async Task NotifyAsync(string notificationName, UserIdentifier user, string subject, string message, NotificationSeverity severity)
        {
            using (var uow = UnitOfWorkManager.Begin())
            {
                // Publishing and the tenant lookup happen within the user's tenant; a user without
                // a tenant dispatches with a null tenant.
                using (UnitOfWorkManager.Current.SetTenantId(user.TenantId))
                {
                    await NotificationPublisher.PublishAsync(notificationName, new MessageNotificationData(message), severity: severity, userIds: new[] { user });
                    await DispatchNotificationAsync(user.TenantId.HasValue ? GetTenant(user.TenantId.Value) : null, new WorkerNotificationData
                    {
                        User = user.UserId.ToString(),
                        Subject = subject,
                        Message = message
                    });
                }

                await uow.CompleteAsync();
            }
        }

        /// <summary>
        /// Whether a context on this connection string reaches its database.
        /// </summary>
        protected virtual bool IsDbAvailable(string connectionString)
        {
            // Any failure, from resolving the context to connecting, yields false instead of an
            // exception.
            try
            {
                using var context = IocManager.Instance.Resolve<IDbContextResolver>().Resolve<ComplianceDbContext>(connectionString, null);
                return context.Database.CanConnect();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// What the agent job interceptor runs a job's ExecuteAsync through.
    /// </summary>
    public interface IAgentJob
    {
        /// <summary>
        /// execute invokes the intercepted ExecuteAsync; the implementation decides whether and
        /// when it runs.
        /// </summary>
        Task RunAsync(object args, Func<Task> execute);
    }
}
