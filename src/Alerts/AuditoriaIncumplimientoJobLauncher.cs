/*
 * Starts the non-compliance audit job for a tenant's rule configurations. Only live configurations
 * whose rule name contains 90% are used, optionally narrowed to one id, and each gets its own job.
 * With no match, nothing starts.
 */
using Abp.Dependency;
using Abp.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Alerts.Parametrization;

namespace Peltafen.Compliance.Alerts
{
    [MultiTenancySideAttribute(MultiTenancySides.Tenant)]

    public class AuditoriaIncumplimientoJobLauncher : AgentJobLauncherBase, ITransientDependency
    {
        public AuditoriaIncumplimientoJobLauncher()
        {

        }

        public void LaunchBackgroundJob(int tenantId, long? userId = null, long? ruleId = null)
        {
            var rules = _dbContextProvider.GetDbContext().RuleConfigurations.Where(e => !e.IsDeleted && e.Rule.Name.Contains("90%")
            && e.TenantId == tenantId
            && (ruleId == null || e.Id == ruleId)).ToArray();

            foreach (var r in rules)
            {
                var parameters = new Dictionary<string, string>
                {
                    { AuditoriaIncumplimientoJob.ConfigurationIdArgName, r.Id.ToString() }
                };

                // Without a user, the job is launched as user id 1.
                Launch(tenantId, userId ?? 1, AuditoriaIncumplimientoJob.TaskName, parameters);
            }
        }

        public Task RunManualRuleConfigurationAlertGenerationJob(int tenantId, long userId, long ruleId)
        {
            // Launching is synchronous; the returned task is already complete.
            LaunchBackgroundJob(tenantId, userId, ruleId);
            return Task.CompletedTask;
        }
    }
}
