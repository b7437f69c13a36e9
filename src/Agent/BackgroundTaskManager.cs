/*
 * Turns a task name into a job class found by reflection and enqueues it through ABP's background
 * job manager, recording an execution before and after. It also adds and removes per-tenant
 * recurring workers. ScheduleSegmentedTask and UnscheduleBackgroundTask find the same worker
 * because both build its key from the task Guid with GetScheduleId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Reflection;
using Abp.Threading;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Enqueues agent jobs by task name: each job class names its task in a TaskName constant.
    /// </summary>
    public static class BackgroundTaskManager
    {
        /// <summary>
        /// EnqueueAsync is generic in the job and argument types, which are only known at run time,
        /// so each call closes it with MakeGenericMethod.
        /// </summary>
        private static readonly MethodInfo EnqueueMethod = typeof(IBackgroundJobManager).GetMethod(nameof(IBackgroundJobManager.EnqueueAsync));
        /// <summary>
        /// Built on first use and then kept for the life of the process.
        /// </summary>
        private static Dictionary<string, Type> _jobTypes;

        /// <summary>
        /// Records the execution (Enqueued, with the job id) for the tenant and user, and hands the
        /// job its tenant, user and execution id in the arguments.
        /// </summary>
        public static void Enqueue(int tenantId, long userId, string taskName, JobArgs args)
        {
            var jobType = GetJobType(taskName);
            // The job's own argument class, the T of its IBackgroundJobBase<T>. Single throws if
            // the job implements that interface more than once.
            var argsType = jobType.GetInterfaces().Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IBackgroundJobBase<>)).GenericTypeArguments[0];
            var jobArgs = (JobArgs)Activator.CreateInstance(argsType);
            foreach (var arg in args)
            {
                // Copies each entry of the caller's arguments into the job's specific argument
                // class.
                jobArgs[arg.Key] = arg.Value;
            }

            using var statusService = IocManager.Instance.ResolveAsDisposable<TaskStatusService>();
            using var backgroundJobManager = IocManager.Instance.ResolveAsDisposable<IBackgroundJobManager>();
            jobArgs.TenantId = tenantId;
            jobArgs.UserId = userId;
            // The execution is created before enqueueing so that its id travels inside the
            // arguments the job receives.
            jobArgs.ExecutionId = statusService.Object.CreateExecution(tenantId, userId, taskName, taskName, true);
            // Reflection does not fill in optional parameters, so the priority and the null delay
            // are passed explicitly; the returned job id is awaited synchronously.
            var jobId = AsyncHelper.RunSync(() => (System.Threading.Tasks.Task<string>)EnqueueMethod.MakeGenericMethod(jobType, argsType)
                .Invoke(backgroundJobManager.Object, new object[] { jobArgs, BackgroundJobPriority.Normal, null }));
            statusService.Object.SetExecutionEnqueued(tenantId, jobArgs.ExecutionId, jobId);
        }

        /// <summary>
        /// Enqueues the task for the tenant, as its admin, each minute its schedule matches, in place of the task
        /// scheduled under the same id.
        /// </summary>
        public static void ScheduleSegmentedTask(int tenantId, ScheduledBackgroundTask task)
        {
            IocManager.Instance.Resolve<IRecurringBackgroundWorkerManager>().Schedule<ScheduledBackgroundTaskWorker>(
                GetScheduleId(Guid.Parse(task.Id)), false, 60000, 60000, worker =>
                {
                    worker.TenantId = tenantId;
                    worker.Task = task;
                });
        }

        public static void UnscheduleBackgroundTask(int tenantId, Guid taskId)
        {
            IocManager.Instance.Resolve<IRecurringBackgroundWorkerManager>().Remove<ScheduledBackgroundTaskWorker>(GetScheduleId(taskId));
        }

        private static long GetScheduleId(Guid taskId)
        {
            // Keeps the first eight bytes of the Guid's byte array, so the same Guid always gives
            // the same key. On a little-endian machine, 00000001-0000-0000-0000-000000000000 gives
            // the bytes 01 00 00 00 00 00 00 00, which is key 1.
            return BitConverter.ToInt64(taskId.ToByteArray(), 0);
        }

        private static Type GetJobType(string taskName)
        {
            // A type qualifies when it is concrete, takes JobArgs-derived arguments and declares a
            // public const TaskName. ToDictionary throws if two types share a TaskName.
            _jobTypes ??= IocManager.Instance.Resolve<ITypeFinder>()
                .Find(t => !t.IsAbstract && IsJobWithJobArgs(t))
                .Select(t => (Type: t, Field: t.GetField("TaskName", BindingFlags.Public | BindingFlags.Static)))
                .Where(j => j.Field is { IsLiteral: true })
                .ToDictionary(j => (string)j.Field.GetRawConstantValue(), j => j.Type);

            // An unknown name throws instead of returning null, so Enqueue never works with a
            // missing type.
            return _jobTypes.TryGetValue(taskName, out var jobType)
                ? jobType
                : throw new ArgumentException($"No job is named '{taskName}'.", nameof(taskName));
        }

        private static bool IsJobWithJobArgs(Type type)
        {
            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IBackgroundJobBase<>) && typeof(JobArgs).IsAssignableFrom(i.GenericTypeArguments[0]));
        }
    }
}
