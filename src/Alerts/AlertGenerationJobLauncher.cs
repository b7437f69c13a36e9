/*
 * Starts and schedules alert generation jobs for rule schedule configurations. Every path ends in
 * a job with AlertGenerationJob's task name, whose arguments carry the recurring job id and a
 * single rule configuration id. A configuration set to run all at once gets one immediate job per
 * live rule, while the scheduling paths reject it. UnscheduleJob recomputes the configuration's
 * status from its rules and removes its recurring job.
 */
using Abp;
using Abp.Dependency;
using Abp.EntityFrameworkCore;
using Abp.Extensions;
using Abp.MultiTenancy;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Localization.SourceFiles;

namespace Peltafen.Compliance.Alerts
{
    [MultiTenancySideAttribute(MultiTenancySides.Tenant)]
    public class AlertGenerationJobLauncher : AgentJobLauncherBase, ITransientDependency
    {
        #region Constructor
        public AlertGenerationJobLauncher(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
        #endregion

        public void LaunchBackgroundJob(int tenantId, long userId, RuleScheduleConfiguration config)
        {
            // Only the first rule that is not soft-deleted is launched. With none, a localized
            // UserFriendlyException is thrown and nothing starts.
            RuleConfiguration firstRule = config.RuleConfigurations.FirstOrDefault(e => !e.IsDeleted)
                ?? throw new UserFriendlyException(Localize("NoRuleConfigurationFound"));

            LaunchBackgroundJob(tenantId, userId, config.JobId, firstRule.Id);
        }

        public void LaunchBackgroundJob(int tenantId, long userId, string recurringJobId, long configurationId)
        {
            // Both values are passed as strings; AlertGenerationJob reads ConfigurationId back
            // with Convert.ToInt64.
            var parameters = new Dictionary<string, string>
            {
                { AlertGenerationJob.RecurringJobIdArgName, recurringJobId },
                { AlertGenerationJob.ConfigurationIdArgName, configurationId.ToString() }
            };

            Launch(tenantId, userId, AlertGenerationJob.TaskName, parameters);
        }

        /// <summary>
        /// Launches the configuration's alert generation now, as the tenant's admin (who is then the one who last
        /// ran it): all its live rules when set to run all at once, otherwise its first.
        /// </summary>
        public void MonitorTerceroRuleScheduleConfigurationBackgroundJobNow(int? tenantId, long ruleScheduleConfigurationId, ExecutionOptions executionType)
        {
            // Loads the configuration with its rules through a tracking query; First throws when
            // the id does not exist, and tenantId.Value below throws when no tenant is given.
            var config = _dbContextProvider.GetDbContext().RuleScheduleConfigurations.Include(e => e.RuleConfigurations).First(e => e.Id == ruleScheduleConfigurationId);
            var userId = GetUser(new UserIdentifier(tenantId, 0)).Id;
            // The new LastRunByUser is set on the tracked entity and is stored only when the
            // context is saved.
            config.LastRunByUser = userId;
            if (executionType != ExecutionOptions.AllAtOnce)
            {
                LaunchBackgroundJob(tenantId.Value, userId, config);
                return;
            }

            foreach (var rule in config.RuleConfigurations.Where(e => !e.IsDeleted))
            {
                LaunchBackgroundJob(tenantId.Value, userId, config.JobId, rule.Id);
            }
        }

        /// <summary>
        /// A configuration with a schedule gets its recurring job (JobId), launching its first live rule as the
        /// tenant's admin each time the schedule matches; as in ScheduleJob, one set to run all at once is rejected.
        /// </summary>
        public void ScheduleRecurringJob(int tenantId, RuleScheduleConfiguration config)
        {
            // A configuration without a schedule is left unscheduled, and no error is raised.
            if (string.IsNullOrWhiteSpace(config.Schedule))
            {
                return;
            }

            if (config.Execution == ExecutionOptions.AllAtOnce)
            {
                throw new ValidationException(new ValidationErrorCodes { Code = "MD00001" });
            }

            RuleConfiguration firstRule = config.RuleConfigurations.FirstOrDefault(e => !e.IsDeleted)
                ?? throw new UserFriendlyException(Localize("NoRuleConfigurationFound"));
            // A job id is created only the first time, so later calls reuse the same id for the
            // recurring task. The rule id in the arguments is fixed here, so a different first
            // rule needs a new call.
            config.JobId ??= Guid.NewGuid().ToString();
            config.LastRunByUser = GetUser(new UserIdentifier(tenantId, 0)).Id;
            BackgroundTaskManager.ScheduleSegmentedTask(tenantId, new ScheduledBackgroundTask
            {
                Id = config.JobId,
                Task = AlertGenerationJob.TaskName,
                ScheduleTime = config.Schedule,
                TaskArguments = new JobArgs(new Dictionary<string, string>
                {
                    { AlertGenerationJob.RecurringJobIdArgName, config.JobId },
                    { AlertGenerationJob.ConfigurationIdArgName, firstRule.Id.ToString() }
                })
            });
        }

        public static void ScheduleJob(int tenantId, long userId, RuleScheduleConfiguration config)
        {
            // Launches the first live rule immediately rather than on a schedule. AllAtOnce is
            // rejected with validation code MD00001 before anything is resolved.
            if (config.Execution == ExecutionOptions.AllAtOnce)
            {
                throw new ValidationException(new ValidationErrorCodes { Code = "MD00001" });
            }

            // The static method resolves a launcher from the container and releases it in finally,
            // even when the launch throws.
            var launcher = IocManager.Instance.Resolve<AlertGenerationJobLauncher>();
            try
            {
                launcher.LaunchBackgroundJob(tenantId, userId, config);
            }
            finally
            {
                IocManager.Instance.Release(launcher);
            }
        }

        public static void UnscheduleJob(int tenantId, RuleScheduleConfiguration config)
        {
            // Status starts as Paused and becomes Enabled when any live rule has an enabled rule
            // in RulesPerRole and a user with no role or with the Operations or ConfigurationOnly
            // role. Example: one live rule with an enabled rule and a role-less user leaves the
            // configuration Enabled, although its job is removed below.
            config.Status = StatusOptions.Paused;

            var schedulerUsers = new string[] { ComplianceRoleNames.User.Operations, ComplianceRoleNames.User.ConfigurationOnly };

            foreach (var r in config.RuleConfigurations.Where(e => !e.IsDeleted))
                if (r.RulesPerRole.Any(e => e.Rule.Status == StatusOptions.Enabled) && r.RuleConfigurationUsers.Any(e => e.Role == null || schedulerUsers.Contains(e.Role.Name)))
                {
                    config.Status = StatusOptions.Enabled;
                    break;
                }

            if (config?.JobId.IsNullOrWhiteSpace() == false)
            {
                // Blocks until the asynchronous unschedule finishes; the call is skipped when
                // JobId is null or blank.
                BackgroundJobSchedule.UnscheduleJobAsync(tenantId, config.JobId).Wait();
            }
        }
    }
}
