/*
 * Paging request for send attempts, narrowed to one subscription id string.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Webhooks.Dto
{
    public class GetAllSendAttemptsInput : PagedResultRequestDto
    {
        public string SubscriptionId { get; set; }
    }
}
