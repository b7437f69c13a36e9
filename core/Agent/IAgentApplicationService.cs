/*
 * Application service contract for agent tasks: lists task statuses for the UI and asks for a job
 * to be cancelled by a string id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Agent
{
    public interface IAgentApplicationService : IApplicationService
    {
        Task<TaskStatusListOutput> GetTaskStatusForUIList(TaskStatusListInput input);

        Task RequestJobCancellation(EntityDto<string> input);
    }
}
