using Abp.Dependency;
using Abp.EntityFrameworkCore;
using Abp.Extensions;
using Abp.MultiTenancy;
using Abp.UI;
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

        /// <summary>
        /// Only the first non-deleted rule is launched; a configuration with none is rejected
        /// before any job is queued.
        /// </summary>
        public void LaunchBackgroundJob(int tenantId, long userId, RuleScheduleConfiguration config)
        {
            RuleConfiguration firstRule = config.RuleConfigurations.FirstOrDefault(e => !e.IsDeleted)
                ?? throw new UserFriendlyException(Localize("NoRuleConfigurationFound"));

            LaunchBackgroundJob(tenantId, userId, config.JobId, firstRule.Id);
        }

        /// <summary>
        /// Job arguments are passed as strings; AlertGenerationJob parses the configuration id back
        /// with Convert.ToInt64.
        /// </summary>
        public void LaunchBackgroundJob(int tenantId, long userId, string recurringJobId, long configurationId)
        {
            var parameters = new Dictionary<string, string>
            {
                { AlertGenerationJob.RecurringJobIdArgName, recurringJobId },
                { AlertGenerationJob.ConfigurationIdArgName, configurationId.ToString() }
            };

            Launch(tenantId, userId, AlertGenerationJob.TaskName, parameters);
        }

        /// <summary>
        /// Configurations set to run all at once cannot be scheduled this way and are rejected with
        /// validation code MD00001.
        /// </summary>
        public static void ScheduleJob(int tenantId, long userId, RuleScheduleConfiguration config)
        {
            if (config.Execution == ExecutionOptions.AllAtOnce)
            {
                throw new ValidationException(new ValidationErrorCodes { Code = "MD00001" });
            }

            // Resolved manually because this method is static; released in finally so the
            // transient launcher does not leak when launching throws.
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

        /// <summary>
        /// Status ends Enabled if any live rule still has an enabled rule and a user with no role
        /// or a scheduler role; otherwise Paused. The recurring job is removed in both cases.
        /// </summary>
        public static void UnscheduleJob(int tenantId, RuleScheduleConfiguration config)
        {
            config.Status = StatusOptions.Paused;

            var schedulerUsers = new string[] { ComplianceRoleNames.User.Operations, ComplianceRoleNames.User.ConfigurationOnly };

            foreach (var r in config.RuleConfigurations.Where(e => !e.IsDeleted))
                if (r.RulesPerRole.Any(e => e.Rule.Status == StatusOptions.Enabled) && r.RuleConfigurationUsers.Any(e => e.Role == null || schedulerUsers.Contains(e.Role.Name)))
                {
                    config.Status = StatusOptions.Enabled;
                    break;
                }

            // A configuration without a job id has nothing registered, so unscheduling is skipped.
            if (config?.JobId.IsNullOrWhiteSpace() == false)
            {
                BackgroundJobSchedule.UnscheduleJobAsync(tenantId, config.JobId).Wait();
            }
        }
    }
}
