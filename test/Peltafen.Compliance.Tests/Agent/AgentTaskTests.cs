/*
 * Tests the maintenance job that is enqueued by task name. Each test enqueues it through
 * BackgroundTaskManager, reads the stored job back from IBackgroundJobStore and runs it in-process
 * through the returned delegate, so a test can cancel or inspect it between enqueueing and
 * running. The task status row is keyed by the execution id carried in the job arguments, and
 * every assertion reads it through the database context rather than through the services. The
 * remaining tests call the job's fault notification, its tenant context lookup and the task status
 * repository directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.EntityFrameworkCore;
using Abp.Reflection;
using Abp.Runtime.Session;
using Newtonsoft.Json;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Maintenance;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Net;
using Peltafen.Compliance.Notifications;
using Xunit;

namespace Peltafen.Compliance.Tests.Agent
{
    public class AgentTaskTests : ComplianceTestBase
    {
        /// <summary>
        /// Every step flag is set to False, and with these arguments a run finishes. An empty
        /// dictionary instead makes the run throw, with calculatecyclecounters in the status text,
        /// as the second test shows.
        /// </summary>
        private static readonly Dictionary<string, string> NoSteps = new()
        {
            { "AktachmentDbOperation", "False" }, { "TempFileCleanupDbCommand", "False" }, { "BackupFileCleanupDbCommand", "False" },
            { "CycleCleanupDbCommand", "False" }, { "RecalcCountersDbCommand", "False" }
        };

        public AgentTaskTests()
        {
            // Forwards these types from the test's LocalIocManager to StaticContainer before any
            // test enqueues or runs a job.
            StaticContainer.Forward(LocalIocManager, typeof(TaskStatusService), typeof(IBackgroundJobManager), typeof(ITypeFinder), typeof(TenantManager), typeof(IDbContextResolver), typeof(DbContextResolver));
        }

        /// <summary>
        /// The job is enqueued by name with Agent JobArgs, but the stored JSON is read back as
        /// Maintenance JobArgs to get its ExecutionId. The newest job is taken as the last of at
        /// most 100 waiting ones, and its status row must already hold the store's job id. Run
        /// calls ExecuteAsync directly, which leaves the job in the store.
        /// </summary>
        private async Task<(string ExecutionId, Func<Task> Run)> EnqueueMaintenanceByNameAsync(Dictionary<string, string> arguments)
        {
            BackgroundTaskManager.Enqueue(AbpSession.GetTenantId(), AbpSession.GetUserId(), MaintenanceAsyncBackgroundJob.TaskName, new Compliance.Agent.JobArgs(arguments));
            var job = (await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100)).Last();
            var args = JsonConvert.DeserializeObject<Compliance.Maintenance.JobArgs>(job.JobArgs);
            Assert.Equal(typeof(MaintenanceAsyncBackgroundJob), Type.GetType(job.JobType));
            Assert.Equal(job.Id.ToString(), UsingDbContext(c => c.TaskStatuses.Single(t => t.Id == args.ExecutionId)).JobId);
            return (args.ExecutionId, () => Resolve<MaintenanceAsyncBackgroundJob>().ExecuteAsync(args));
        }

        private Compliance.Agent.TaskStatus Status(string id) => UsingDbContext(c => c.TaskStatuses.Single(t => t.Id == id));

        [Fact]
        public async Task A_job_enqueued_by_name_runs_and_the_task_log_lists_its_run()
        {
            var (id, run) = await EnqueueMaintenanceByNameAsync(NoSteps);
            Assert.Equal(nameof(TaskState.Enqueued), Status(id).TaskState);

            await run();

            // Assert.Single also proves that only this run is listed, and 100 is the percentage of
            // a finished run.
            var listed = Assert.Single((await Resolve<IAgentApplicationService>().GetTaskStatusForUIList(new TaskStatusListInput())).Items);
            Assert.Equal((id, MaintenanceAsyncBackgroundJob.TaskName, nameof(TaskState.Finished), 100), (listed.Id, listed.TaskName, listed.TaskState, listed.Percentage));
            Assert.True(listed.EndTime >= listed.StartTime && listed.DurationMS >= 0);
        }

        [Fact]
        public async Task A_cancelled_job_is_not_run_and_a_failing_one_ends_faulted()
        {
            // Its arguments are as empty as those of the failing job below, yet its run returns
            // without throwing. That shows the cancellation request stops the job before any step
            // runs.
            var cancelled = await EnqueueMaintenanceByNameAsync(new Dictionary<string, string>());
            await Resolve<IAgentApplicationService>().RequestJobCancellation(new EntityDto<string>(cancelled.ExecutionId));
            await cancelled.Run();

            var failing = await EnqueueMaintenanceByNameAsync(new Dictionary<string, string>());
            await Assert.ThrowsAnyAsync<Exception>(failing.Run);

            Assert.Equal(nameof(TaskState.Aborted), Status(cancelled.ExecutionId).TaskState);
            Assert.NotNull(Status(cancelled.ExecutionId).AbortTime);
            Assert.Equal(nameof(TaskState.Faulted), Status(failing.ExecutionId).TaskState);
            Assert.Contains("calculatecyclecounters", Status(failing.ExecutionId).StatusText);
        }

        [Fact]
        public async Task A_faulted_job_notifies_its_user_and_mails_them()
        {
            var args = new Compliance.Agent.JobArgs { TenantId = AbpSession.TenantId, UserId = AbpSession.UserId };

            // Called directly with a JobArgs that holds only the tenant and the user. The test
            // then checks the tenant notification, its per-user row and the mail files written to
            // the folder named by the MailFolder setting.
            await Resolve<MaintenanceAsyncBackgroundJob>().PublishFaultedNotification(args, new InvalidOperationException("The import file is empty"));

            var notification = UsingDbContext(c => c.TenantNotifications.Single(n => n.NotificationName == AppNotificationNames.AgentOperationFaulted));
            Assert.Contains("The import file is empty", notification.Data);
            Assert.True(UsingDbContext(c => c.UserNotifications.Any(n => n.TenantNotificationId == notification.Id && n.UserId == AbpSession.UserId)));
            var folder = Resolve<ISettingManager>().GetSettingValue(StandInSettingProvider.MailFolder);
            var email = UsingDbContext(c => c.Users.Single(u => u.Id == AbpSession.UserId).EmailAddress);
            Assert.Contains(Directory.GetFiles(folder).Select(File.ReadAllText), m => m.Contains("To: " + email) && m.Contains("Your task has failed") && m.Contains("The import file is empty"));
        }

        [Fact]
        public void A_tenant_without_a_connection_string_of_its_own_gets_a_context_on_the_default_database()
        {
            var job = Resolve<MaintenanceAsyncBackgroundJob>();

            // Both a null and a blank connection string must fall back; finding the Default tenant
            // shows that the context is on the default database.
            foreach (var connectionString in new[] { null, " " })
            {
                using var context = job.GetDbContext(new Tenant("Acme", "Acme") { ConnectionString = connectionString });
                Assert.Contains(context.Tenants.ToList(), t => t.TenancyName == "Default");
            }
        }

        [Fact]
        public async Task Listing_the_task_names_leaves_the_unit_of_work_its_context()
        {
            // Both repository calls share one unit of work. If listing the names disposed its
            // context, CountAsync would fail instead of returning 0, the count expected because
            // nothing was enqueued.
            await WithUnitOfWorkAsync(async () =>
            {
                var repository = Resolve<TaskStatusRepository>();
                await repository.GetAllAvailableTaskFriendlyNamesAsync(AbpSession.TenantId);
                Assert.Equal(0, await repository.CountAsync());
            });
        }
    }
}
