using System.Linq;
using System.Threading.Tasks;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix.Operational;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentAsyncBackgroundJob
    {
        /// <summary>
        /// Keeps the run in the configuration's history and ends its launched batch jobs, on the context given (then
        /// disposed) or on the job's own.
        /// </summary>
        private async Task RecordBatchHistory(RiskAssessmentBatchHistory record, ComplianceDbContext context)
        {
            using var uow = UnitOfWorkManager.Begin();
            var cntx = context ?? await DbContextProvider.GetDbContextAsync();
            var config = await cntx.RiskAssessmentBatchConfigs.IgnoreQueryFilters().SingleAsync(c => c.Id == record.ConfigurationId);
            record.TenantId = config.TenantId;
            cntx.RiskAssessmentBatchHistories.Add(record);
            await FinishBatchJobsAsync(cntx, config.Id);
            await uow.CompleteAsync();
            context?.Dispose();
        }

        /// <summary>
        /// A run cancelled before it started ends its configuration's launched batch jobs too, so the next launch runs.
        /// </summary>
        protected override async Task AbortedBeforeStartAsync(JobArgs args)
        {
            using var uow = UnitOfWorkManager.Begin();
            await FinishBatchJobsAsync(await DbContextProvider.GetDbContextAsync(), (long)args.ArgumentOf(ConfigurationIdArgName));
            await uow.CompleteAsync();
        }

        private static async Task FinishBatchJobsAsync(ComplianceDbContext cntx, long configurationId)
        {
            foreach (var job in await cntx.RiskAssessmentBatchJobs.IgnoreQueryFilters().Where(j => j.ConfigurationId == configurationId && !j.Finished).ToListAsync())
            {
                job.Finished = true;
                job.FinishTime = Clock.Now;
            }

            await cntx.SaveChangesAsync();
        }
    }
}
