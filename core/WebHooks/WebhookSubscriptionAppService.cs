/*
 * Exposes webhook subscription lookup as an application service. The id goes straight to the
 * subscription manager, and the manager's task is returned without being awaited, so whatever the
 * manager returns or throws reaches the caller unchanged.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Webhooks;

namespace Peltafen.Compliance.WebHooks
{
    public class WebhookSubscriptionAppService : ApplicationService, IWebhookSubscriptionAppService
    {
        private readonly IWebhookSubscriptionManager _webhookSubscriptionManager;

        public WebhookSubscriptionAppService(IWebhookSubscriptionManager webhookSubscriptionManager)
        {
            _webhookSubscriptionManager = webhookSubscriptionManager;
        }

        public Task<WebhookSubscription> GetSubscription(Guid id)
        {
            return _webhookSubscriptionManager.GetAsync(id);
        }
    }
}
