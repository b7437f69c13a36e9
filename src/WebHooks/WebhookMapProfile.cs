/*
 * Maps paged results between any element types, and flattens each webhook send attempt into its
 * list output, taking the webhook name and payload from its event.
 */
using Abp.Application.Services.Dto;
using Abp.Webhooks;
using AutoMapper;
using Peltafen.Compliance.Webhooks.Dto;

namespace Peltafen.Compliance.WebHooks
{
    public class WebhookMapProfile : Profile
    {
        public WebhookMapProfile()
        {
            CreateMap(typeof(PagedResultDto<>), typeof(PagedResultDto<>));
            CreateMap<WebhookSendAttempt, GetAllSendAttemptsOutput>()
                .ForMember(d => d.WebhookName, o => o.MapFrom(s => s.WebhookEvent.WebhookName))
                .ForMember(d => d.Data, o => o.MapFrom(s => s.WebhookEvent.Data));
        }
    }
}
