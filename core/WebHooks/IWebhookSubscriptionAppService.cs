/*
 * Contract for loading one webhook subscription by its Guid id.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Webhooks;

namespace Peltafen.Compliance.WebHooks
{
    public interface IWebhookSubscriptionAppService : IApplicationService
    {
        Task<WebhookSubscription> GetSubscription(Guid id);
    }
}
