/*
 * Contract for reading webhook send attempts, either paged for a subscription or listed for one
 * event, and for resending an attempt named by its string id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Webhooks.Dto;

namespace Peltafen.Compliance.WebHooks
{
    public interface IWebhookAttemptAppService : IApplicationService
    {
        Task<PagedResultDto<GetAllSendAttemptsOutput>> GetAllSendAttempts(GetAllSendAttemptsInput input);

        Task<ListResultDto<GetAllSendAttemptsOfWebhookEventOutput>> GetAllSendAttemptsOfWebhookEvent(GetAllSendAttemptsOfWebhookEventInput input);

        Task Resend(string sendAttemptId);
    }
}
