using System.Linq;
using System.Threading.Tasks;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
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
            foreach (var job in await cntx.RiskAssessmentBatchJobs.IgnoreQueryFilters().Where(j => j.ConfigurationId == config.Id && !j.Finished).ToListAsync())
            {
                job.Finished = true;
                job.FinishTime = Clock.Now;
            }

            await cntx.SaveChangesAsync();
            await uow.CompleteAsync();
            context?.Dispose();
        }
    }
}
