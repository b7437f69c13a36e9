/*
 * Immutable view of one send attempt of a webhook event: each value is set once through the
 * constructor and exposed only by a get-only property.
 */
using System;
using System.Net;

namespace Peltafen.Compliance.Webhooks.Dto
{
    public class GetAllSendAttemptsOfWebhookEventOutput
    {
        /// <summary>
        /// The parameter order differs from the property order (id fifth, tenant sixth). Both event
        /// and subscription ids are Guids, so swapping them still compiles; callers must follow
        /// this order exactly.
        /// </summary>
        public GetAllSendAttemptsOfWebhookEventOutput(Guid webhookEventId, DateTime creationTime, string response, HttpStatusCode? responseStatusCode,
            Guid id, int? tenantId, Guid webhookSubscriptionId)
        {
            WebhookEventId = webhookEventId;
            CreationTime = creationTime;
            Response = response;
            ResponseStatusCode = responseStatusCode;
            Id = id;
            TenantId = tenantId;
            WebhookSubscriptionId = webhookSubscriptionId;
        }

        public Guid Id { get; }

        public Guid WebhookEventId { get; }

        public Guid WebhookSubscriptionId { get; }

        public int? TenantId { get; }

        public DateTime CreationTime { get; }

        public string Response { get; }

        /// <summary>
        /// Nullable, so an attempt without a recorded HTTP status can still be represented.
        /// </summary>
        public HttpStatusCode? ResponseStatusCode { get; }
    }
}
