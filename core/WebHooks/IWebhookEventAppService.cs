/*
 * Contract for loading one webhook event by its string id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Webhooks;

namespace Peltafen.Compliance.WebHooks
{
    public interface IWebhookEventAppService : IApplicationService
    {
        Task<WebhookEvent> Get(string id);
    }
}
