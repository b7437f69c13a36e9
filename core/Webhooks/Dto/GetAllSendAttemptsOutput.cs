/*
 * Row of a paged send-attempt list: the attempt's Guid id from EntityDto, plus its event id,
 * webhook name, payload data, response and status, all settable for mapping.
 */
using System;
using System.Net;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Webhooks.Dto
{
    public class GetAllSendAttemptsOutput : EntityDto<Guid>
    {
        public Guid WebhookEventId { get; set; }

        public string WebhookName { get; set; }

        public string Data { get; set; }

        public string Response { get; set; }

        public HttpStatusCode? ResponseStatusCode { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
