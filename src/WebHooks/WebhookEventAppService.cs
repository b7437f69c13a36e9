/*
 * Returns one stored webhook event for the current session's tenant, read through the webhook
 * event store; callers need the subscription page permission set on the class.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Abp.Authorization;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Webhooks;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Webhooks.Dto;

namespace Peltafen.Compliance.WebHooks
{
    [AbpAuthorize(AppPermissions.Pages_Administration_WebhookSubscription)]
    public class WebhookEventAppService : ComplianceAppServiceBase, IWebhookEventAppService
    {
        private readonly IWebhookEventStore _webhookEventStore;

        public WebhookEventAppService(IWebhookEventStore webhookEventStore)
        {
            _webhookEventStore = webhookEventStore;
        }

        public async Task<WebhookEvent> Get(string id)
        {
            // Guid.Parse throws when the id is not a GUID, so a malformed id fails before the
            // store is queried.
            var webHookEvent = await _webhookEventStore.GetAsync(AbpSession.TenantId, Guid.Parse(id));
            return webHookEvent;
        }
    }
}
