/*
 * Application-service contract for the workflow feature. On the definition side it covers steps,
 * choices, choice targets, organization units, the initial step, approval, listing, and export as
 * a file or PDF. On the running side it covers jobs: taking, assigning, prioritizing, forwarding,
 * going back, postponing, and listing closed jobs and inboxes. Every deletion takes an
 * EntityDto<string> wrapping the string id of the thing removed. Job calls take a long job id,
 * either directly or inside a small input object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.Workflows.Inbox;

namespace Peltafen.Compliance.Workflows
{
    public interface IWorkflowApplicationService : IApplicationService
    {
        Task<StepInfo> CreateOrUpdateStep(StepEditInput input);

        Task<ChoiceInfo> AddChoice(ChoiceEditInput input);

        Task ModifyChoice(ChoiceEditInput input);

        Task DeleteChoice(EntityDto<string> input);

        Task DeleteChoiceTarget(EntityDto<string> input);

        Task DeleteOrganizationUnit(EntityDto<string> input);

        Task DeleteStep(EntityDto<string> input);

        Task<WorkflowDefinitionDto> CreateOrUpdateWorkflow(WorkflowDefinitionEditInput input);

        Task<WorkflowDefinitionOUDto> AddOrganizationUnit(WorkflowDefinitionOUEditInput input);

        Task<OrganizationUnitDto[]> GetAvailableOrganizationUnits(string id);

        Task<PagedResultDto<WorkflowDefinitionDto>> GetWorkflowsForUIList(WorkflowDefinitionListInput input);

        Task<WorkflowDefinitionInfo> GetWorkflowForEdit(string id);

        Task<StepDto> GetStepForEdit(string id);

        /// <summary>
        /// filter defaults to null, so callers may omit it.
        /// </summary>
        Task<WorkflowDefinitionDto[]> QueryApprovedWorkflows(string filter = null);

        Task SetInitialStep(SetInitialStepEditInput input);

        Task ApproveWorkflow(WorkflowDefinitionApprovalEditInput input);

        Task<WorkflowFileDto> GetWorkflowFile(string id);

        Task<FileDto> GetWorkflowFileAsPdf(string id);

        Task DeleteWorkflowDefinition(EntityDto<string> input);

        Task<StepInfo> GetJobStepInfo(long jobId);

        Task<InboxViewDto[]> GetClosedJobs(ClosedJobListInput input);

        Task<JobNavigation> GetJobNavigation(long jobId);

        /// <summary>
        /// The job id arrives wrapped in EntityDto&lt;long&gt;, not as a bare long.
        /// </summary>
        Task TryTakeJob(EntityDto<long> input);

        Task AssignJobToUser(JobUserAssignInput input);

        Task SetPriority(JobSetPriorityInput input);

        Task Forward(ForwardWorkflow input);

        Task Back(BackStep input);

        Task Pospone(PosponeJob input);

        Task<List<NameValue>> GetAvailableEventTypesForFilteringLeaderInbox(long organizationUnitId);

        Task<List<NameValue>> GetAvailableEventTypesForFilteringUserInbox(long organizationUnitId);

        Task<OrganizationUnitUserListDto[]> GetOrganizationUnitUserList(long organizationUnitId);

        Task<ChoiceTargetOUUsers> GetChoiceTargetOUUsers(string choiceTargetId, long organizationUnitId);

        Task<PagedResultDto<InboxViewDto>> GetInboxForLeader(GetInboxForLeaderInput input);

        Task<PagedResultDto<InboxViewDto>> GetInboxForUser(GetInboxInput input);

        /// <summary>
        /// Takes no input, unlike the paged user and leader inbox calls, which take filter objects.
        /// </summary>
        Task<InboxViewModel> GetInbox();
    }
}
