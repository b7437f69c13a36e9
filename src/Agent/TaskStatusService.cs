/*
 * Drives the lifecycle of a TaskStatus record: created as Enqueued, given a job id, marked
 * Executing, updated with status text, flagged for cancellation, and closed with an end state.
 * Writes go by property name through SetTaskStatusProperty(ies), with every value passed as a
 * string, even dates and numbers. Most async variants run the synchronous method on the thread
 * pool via Task.Run; GetJobIdAsync instead calls ReadTaskStatusPropertyAsync.
 */
using System.Transactions;
using Abp;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using Abp.Dependency;
using Abp.Extensions;
using Abp.Runtime.Session;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Agent
{
    public partial class TaskStatusService : ITransientDependency
    {
        public string GetJobId(int? tenantId, string id)
        {
            // Returns the stored JobId as text, read by property name.
            return ReadTaskStatusProperty(tenantId, id, nameof(TaskStatus.JobId));
        }

        public Task<string> GetJobIdAsync(int? tenantId, string id)
        {
            return ReadTaskStatusPropertyAsync(tenantId, id, nameof(TaskStatus.JobId));
        }


        /// <summary>
        /// Returns the new record's Id as text, read after InsertExecution, which is therefore
        /// expected to assign it.
        /// </summary>
        public string CreateExecution(int tenantId, long userId, string taskName, string friendlyName, bool cancellable = false)
        {
            // New records start Enqueued at 0 percent, with a concurrency limit of 1, TaskId fixed
            // to 1111, and start and modification times in UTC.
            TaskStatus execution = new()
            {
                AbortTime = null,
                Cancellable = cancellable,
                CancellationRequested = false,
                ConcurrentLimit = 1,
                ConcurrentLimitReached = false,
                DurationMS = 0,
                EndTime = null,
                FriendlyName = friendlyName,
                HostExecution = null,
                JobId = null,
                LastModificationTime = DateTime.UtcNow,
                LastModifierUserId = userId,
                Percentage = 0,
                StartTime = DateTime.UtcNow,
                StatusText = "",
                TaskId = 1111,
                TaskName = taskName,
                TaskState = TaskState.Enqueued.ToString(),
                TenantId = tenantId,
                Total = 0,
                User = userId,
            };
            InsertExecution(execution);

            return execution.Id.ToString();
        }

        public Task<string> CreateExecutionAsync(int tenantId, long userId, string taskName, string friendlyName, bool cancellable = false)
        {
            return System.Threading.Tasks.Task.Run(() => CreateExecution(tenantId, userId, taskName, friendlyName, cancellable));
        }

        public bool IsCancellationRequested(int tenantId, string id)
        {
            // Only the exact text "1" counts as requested, which is the value RequestCancellation
            // stores.
            bool result = ReadTaskStatusProperty(tenantId, id, nameof(TaskStatus.CancellationRequested)) == "1";

            return result;
        }

        public Task<bool> IsCancellationRequestedAsync(int tenantId, string id)
        {
            return System.Threading.Tasks.Task.Run(() => IsCancellationRequested(tenantId, id));
        }

        public void RequestCancellation(int tenantId, string id)
        {
            SetTaskStatusProperty(tenantId, id, nameof(TaskStatus.CancellationRequested), "1");
        }

        public Task RequestCancellationAsync(int tenantId, string id)
        {
            return System.Threading.Tasks.Task.Run(() => RequestCancellation(tenantId, id));
        }

        /// <summary>
        /// Stores the job id and sets both StatusText and TaskState to "Enqueued".
        /// </summary>
        public void SetExecutionEnqueued(int tenantId, string id, string jobId)
        {
            SetTaskStatusProperties(tenantId, id, new[]
            {
                new KeyValuePair<string, string>(nameof(TaskStatus.JobId), jobId),
                new KeyValuePair<string, string>(nameof(TaskStatus.StatusText), TaskState.Enqueued.ToString()),
                new KeyValuePair<string, string>(nameof(TaskStatus.TaskState), TaskState.Enqueued.ToString())
            });
        }

        public Task SetExecutionEnqueuedAsync(int tenantId, string id, string jobId)
        {
            return System.Threading.Tasks.Task.Run(() => SetExecutionEnqueued(tenantId, id, jobId));
        }

        public void SetExecutionEnd(int tenantId, string id, TaskState state, string statusText = null)
        {
            // One timestamp serves both EndTime and AbortTime, so an aborted task gets identical
            // values for the two.
            DateTime now = DateTime.UtcNow;
            // Dates are written with DateTime.ToString, which follows the current culture. For
            // example, state Aborted with a null statusText sets AbortTime equal to EndTime,
            // CancellationRequested to true, and StatusText to "Aborted"; for any other state
            // AbortTime is written as null. DurationMS is always "-1".
            SetTaskStatusProperties(tenantId, id, new[]
            {
                new KeyValuePair<string, string>(nameof(TaskStatus.EndTime), now.ToString()),
                new KeyValuePair<string, string>(nameof(TaskStatus.CancellationRequested), (state == TaskState.Aborted).ToString()),
                new KeyValuePair<string, string>(nameof(TaskStatus.DurationMS), "-1"),
                new KeyValuePair<string, string>(nameof(TaskStatus.TaskState), state.ToString()),
                new KeyValuePair<string, string>(nameof(TaskStatus.AbortTime), state == TaskState.Aborted ? now.ToString() : null),
                new KeyValuePair<string, string>(nameof(TaskStatus.StatusText), statusText ?? state.ToString())
            });
        }

        public Task SetExecutionEndAsync(int tenantId, string id, TaskState state, string statusText = null)
        {
            return System.Threading.Tasks.Task.Run(() => SetExecutionEnd(tenantId, id, state, statusText));
        }

        public void SetExecutionExecuting(int tenantId, string id)
        {
            // Overwrites StartTime, so after this call it holds when execution began rather than
            // when the record was created.
            SetTaskStatusProperties(tenantId, id, new[]
            {
                new KeyValuePair<string, string>(nameof(TaskStatus.StartTime), DateTime.UtcNow.ToString()),
                new KeyValuePair<string, string>(nameof(TaskStatus.TaskState), TaskState.Executing.ToString())
            });
        }

        public Task SetExecutionExecutingAsync(int tenantId, string id)
        {
            return System.Threading.Tasks.Task.Run(() => SetExecutionExecuting(tenantId, id));
        }

        public void SetExecutionStatusText(int tenantId, string id, string statusText)
        {
            SetTaskStatusProperty(tenantId, id, nameof(TaskStatus.StatusText), statusText);
        }

        public Task SetExecutionStatusTextAsync(int tenantId, string id, string statusText)
        {
            return System.Threading.Tasks.Task.Run(() => SetExecutionStatusText(tenantId, id, statusText));
        }
    }
}
