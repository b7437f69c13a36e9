/*
 * Serves webhook send attempts to the administration pages: a paged list of attempts for one
 * subscription, all attempts for one event with the newest first, and a resend. Resend rebuilds
 * the delivery arguments from the stored attempt, the event fetched through the event app service,
 * and the subscription read both through the subscription app service and the subscription
 * repository. It then queues a WebhookSenderJob, so delivery happens later when that background
 * job runs. Listing needs the class permission; resending also needs the resend permission.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Webhooks;
using Abp.Webhooks.BackgroundWorker;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Webhooks.Dto;

namespace Peltafen.Compliance.WebHooks
{
    [AbpAuthorize(AppPermissions.Pages_Administration_Webhook_ListSendAttempts)]
    public class WebhookSendAttemptAppService : ComplianceAppServiceBase, IWebhookAttemptAppService
    {
        private readonly IWebhookEventAppService _webhookEventAppService;
        private readonly IWebhookSubscriptionAppService _webhookSubscriptionAppService;
        private readonly IBackgroundJobManager _backgroundJobManager;
        private readonly IWebhookSendAttemptStore _webhookSendAttemptStore;
        private readonly IRepository<WebhookSubscriptionInfo, Guid> _subscriptionRepository;

        public WebhookSendAttemptAppService(IWebhookSendAttemptStore webhookSendAttemptStore, IBackgroundJobManager backgroundJobManager,
            IWebhookEventAppService webhookEventAppService, IWebhookSubscriptionAppService webhookSubscriptionAppService, IRepository<WebhookSubscriptionInfo, Guid> subscriptionRepository)
        {
            _webhookSendAttemptStore = webhookSendAttemptStore;
            _backgroundJobManager = backgroundJobManager;
            _webhookEventAppService = webhookEventAppService;
            _webhookSubscriptionAppService = webhookSubscriptionAppService;
            _subscriptionRepository = subscriptionRepository;
        }

        public async Task<PagedResultDto<GetAllSendAttemptsOutput>> GetAllSendAttempts(GetAllSendAttemptsInput input)
        {
            // SubscriptionId arrives as a string and is parsed as a GUID; MaxResultCount and
            // SkipCount go to the store as page size and offset.
            var webhookSendAttemptFiltered = await _webhookSendAttemptStore.GetAllSendAttemptsBySubscriptionAsPagedListAsync(AbpSession.TenantId, Guid.Parse(input.SubscriptionId), input.MaxResultCount, input.SkipCount);

            // When the store returns null, this empty page is what gets mapped, so the caller
            // receives an empty result rather than null.
            IPagedResult<WebhookSendAttempt> webhookSendAttemptsPage = new PagedResultDto<WebhookSendAttempt>();

            if (webhookSendAttemptFiltered != null)
            {
                webhookSendAttemptsPage = webhookSendAttemptFiltered;
            }

            var webhookSendAttempts =
                ObjectMapper.Map<PagedResultDto<GetAllSendAttemptsOutput>>(webhookSendAttemptsPage);

            return webhookSendAttempts;
        }

        public async Task<ListResultDto<GetAllSendAttemptsOfWebhookEventOutput>> GetAllSendAttemptsOfWebhookEvent(GetAllSendAttemptsOfWebhookEventInput input)
        {
            var webhookSendAttempts = await _webhookSendAttemptStore.GetAllSendAttemptsByWebhookEventIdAsync(AbpSession.TenantId, input.WebhookEventId);

            // Attempts are projected first and then sorted in memory by CreationTime, newest
            // first.
            return new ListResultDto<GetAllSendAttemptsOfWebhookEventOutput>(
                webhookSendAttempts.Select(e => new GetAllSendAttemptsOfWebhookEventOutput(
                    e.WebhookEventId,
                    e.CreationTime,
                    e.Response,
                    e.ResponseStatusCode,
                    e.Id,
                    e.TenantId,
                    e.WebhookSubscriptionId
                    )
                ).OrderByDescending(t => t.CreationTime).ToList()
            );
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_Webhook_ResendWebhook)]
        public async Task Resend(string sendAttemptId)
        {
            // The attempt is looked up under the session tenant, while the queued job takes its
            // TenantId from the event.
            var sendAttempt = await _webhookSendAttemptStore.GetAsync(AbpSession.TenantId, Guid.Parse(sendAttemptId));
            var webhookEvent = await _webhookEventAppService.Get(sendAttempt.WebhookEventId.ToString());
            var subscription = await _webhookSubscriptionAppService.GetSubscription(sendAttempt.WebhookSubscriptionId);
            // The subscription entity is read again from the repository because the headers come
            // from its GetWebhookHeaders; URI and secret come from the app-service result.
            var headerInfos = await _subscriptionRepository.GetAsync(subscription.Id);

            var jobArgs = new WebhookSenderArgs()
            {
                TenantId = webhookEvent.TenantId,
                WebhookEventId = webhookEvent.Id,
                Data = webhookEvent.Data,
                WebhookName = webhookEvent.WebhookName,
                WebhookSubscriptionId = sendAttempt.WebhookSubscriptionId,
                WebhookUri = subscription.WebhookUri,
                Secret = subscription.Secret,
                Headers = headerInfos.GetWebhookHeaders()
            };

            // Only enqueues the job; nothing is sent during this call.
            await _backgroundJobManager.EnqueueAsync<WebhookSenderJob, WebhookSenderArgs>(jobArgs);
        }
    }
}
