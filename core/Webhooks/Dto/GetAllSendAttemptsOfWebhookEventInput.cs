/*
 * Names the webhook event whose send attempts are to be listed.
 */
using System;

namespace Peltafen.Compliance.Webhooks.Dto
{
    public class GetAllSendAttemptsOfWebhookEventInput
    {
        public Guid WebhookEventId { get; set; }
    }
}
