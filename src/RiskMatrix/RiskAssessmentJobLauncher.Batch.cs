using Abp;
using Abp.Runtime.Session;
using Abp.Threading;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.RiskMatrix.Operational;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentJobLauncher
    {
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public ComplianceAgentResource AgentResource { get; set; }

        /// <summary>
        /// Keeps the launch as a batch job of the configuration, unfinished until its run has ended, and enqueues the
        /// run for the configuration's tenant, as the user of the session (or the tenant's admin).
        /// </summary>
        public long LaunchJob(JobRequest request)
        {
            var config = request.Configuration;
            var context = DbContextProvider.GetDbContext();
            var job = context.RiskAssessmentBatchJobs.Add(new RiskAssessmentBatchJob { TenantId = config.TenantId, ConfigurationId = config.Id }).Entity;
            context.SaveChanges();

            LaunchBackgroundJob(config.TenantId, AbpSession.UserId ?? GetUser(new UserIdentifier(config.TenantId, 0)).Id, config);

            return job.Id;
        }

        public string GetJobAgent()
        {
            return AsyncHelper.RunSync(() => AgentResource.FindMostSuitableComplianceAgentInstanceAsync());
        }
    }
}
