using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// What the inbox asks of the engine: the user's job is done (finalized) and sent on, sent back or
    /// put off.
    /// </summary>
    public partial class WorkflowService
    {
        /// <summary>
        /// Sends the job to the step of the choice target, in the target's unit, to the step's assignee.
        /// </summary>
        public async Task Forward(long jobId, string choiceTargetId)
        {
            var cntx = GetContext();
            var job = await FinalizeJobAsync(jobId);
            var target = await cntx.ChoiceTargets.SingleAsync(t => t.Id == choiceTargetId);
            var step = await cntx.Steps.FirstAsync(s => s.Id == target.StepId || (s.WorkflowDefinitionId == job.WorkflowDefinitionId && s.TenantId == job.TenantId && s.Code == target.ReferenceId));
            await ForwardAsync(new ForwardWorkflow
            {
                InstanceId = job.WorkflowInstanceID,
                FromJobId = job.Id,
                ChoiceId = step.Code,
                OrganizationUnitId = target.WorkflowDefinitionOUId ?? target.JobOrganizationUnitId ?? job.OrganizationUnitId ?? 0,
                TargetUserId = step.AssigneeID
            });
        }

        /// <summary>
        /// Sends the job back to the step of the job before it, to whom that job was assigned.
        /// </summary>
        public async Task Back(long jobId)
        {
            var job = await FinalizeJobAsync(jobId);
            var previous = job.PreviousId.HasValue ? await GetContext().Jobs.SingleAsync(j => j.Id == job.PreviousId) : null;
            await BackAsync(new BackStep
            {
                InstanceId = job.WorkflowInstanceID,
                FromJobId = job.Id,
                JobCode = job.Code,
                TargetUserId = previous?.AssignedTo
            });
        }

        /// <summary>
        /// Puts the job off until the given date (or by its step's days to postpone): a copy of it is
        /// due that many days later, postponed until then.
        /// </summary>
        public async Task Postpone(long jobId, DateTime? postponedUntil)
        {
            var cntx = GetContext();
            var job = await FinalizeJobAsync(jobId);
            job.PosponeDaysNumberToExpire = postponedUntil.HasValue
                ? (postponedUntil.Value.Date - DateUtils.GetCurrentBrazilTime().Date).Days
                : (await cntx.Steps.SingleAsync(s => s.Id == job.StepId)).PosponeDaysNumberToExpire;
            await PosponeAsync(new PosponeJob { ChoiceTargetId = job.Id });

            var copy = await cntx.Jobs.Where(j => j.WorkflowInstanceID == job.WorkflowInstanceID).OrderByDescending(j => j.Id).FirstAsync();
            copy.Status = JobStatus.Postponed;
            copy.PostponedUntil = postponedUntil;
        }

        private async Task<Job> FinalizeJobAsync(long jobId)
        {
            var job = await GetContext().Jobs.SingleAsync(j => j.Id == jobId);
            job.Status = JobStatus.Finalized;
            job.CompletedAt = DateUtils.GetCurrentBrazilTime();
            return job;
        }
    }
}
