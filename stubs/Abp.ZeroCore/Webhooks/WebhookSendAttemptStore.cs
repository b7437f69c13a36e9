// Stand-in for Abp.ZeroCore's webhook send attempt store: the attempts kept in their table through a repository,
// each with its event.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq;
using Abp.Threading;

namespace Abp.Webhooks
{
    public class WebhookSendAttemptStore : IWebhookSendAttemptStore, ITransientDependency
    {
        private readonly IRepository<WebhookSendAttempt, Guid> _webhookSendAttemptRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public WebhookSendAttemptStore(IRepository<WebhookSendAttempt, Guid> webhookSendAttemptRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _webhookSendAttemptRepository = webhookSendAttemptRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; } = NullAsyncQueryableExecuter.Instance;

        [UnitOfWork]
        public virtual Task InsertAsync(WebhookSendAttempt webhookSendAttempt)
        {
            return _unitOfWorkManager.SaveInTenantAsync(webhookSendAttempt.TenantId, () => _webhookSendAttemptRepository.InsertAsync(webhookSendAttempt));
        }

        [UnitOfWork]
        public virtual Task UpdateAsync(WebhookSendAttempt webhookSendAttempt)
        {
            return _unitOfWorkManager.SaveInTenantAsync(webhookSendAttempt.TenantId, () => _webhookSendAttemptRepository.UpdateAsync(webhookSendAttempt));
        }

        [UnitOfWork]
        public virtual Task DeleteAsync(WebhookSendAttempt webhookSendAttempt)
        {
            return _unitOfWorkManager.SaveInTenantAsync(webhookSendAttempt.TenantId, () => _webhookSendAttemptRepository.DeleteAsync(webhookSendAttempt));
        }

        [UnitOfWork]
        public virtual Task<WebhookSendAttempt> GetAsync(int? tenantId, Guid id)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, () => _webhookSendAttemptRepository.GetAsync(id));
        }

        [UnitOfWork]
        public virtual Task<int> GetSendAttemptCountAsync(int? tenantId, Guid webhookId, Guid webhookSubscriptionId)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, () =>
                _webhookSendAttemptRepository.CountAsync(a => a.WebhookEventId == webhookId && a.WebhookSubscriptionId == webhookSubscriptionId));
        }

        /// <summary>
        /// Whether the subscription's last searchCount attempts all failed.
        /// </summary>
        [UnitOfWork]
        public virtual Task<bool> HasXConsecutiveFailAsync(int? tenantId, Guid subscriptionId, int searchCount)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, async () =>
            {
                var lastStatusCodes = await AsyncQueryableExecuter.ToListAsync(_webhookSendAttemptRepository.GetAll()
                    .Where(a => a.WebhookSubscriptionId == subscriptionId)
                    .OrderByDescending(a => a.CreationTime)
                    .Take(searchCount)
                    .Select(a => a.ResponseStatusCode));

                // This stub counts any 2xx code as a success and a null code as a failure, while
                // ABP's store counts only 200 OK as a success. It gives false when the
                // subscription has fewer than searchCount attempts, since Count then falls short.
                // For example, with searchCount 3 and latest codes 500, null, 204, it gives false
                // because 204 passes; with 500, null, 404 it gives true.
                return lastStatusCodes.Count == searchCount && lastStatusCodes.All(code => code == null || (int)code < 200 || (int)code >= 300);
            });
        }

        [UnitOfWork]
        public virtual Task<IPagedResult<WebhookSendAttempt>> GetAllSendAttemptsBySubscriptionAsPagedListAsync(int? tenantId, Guid subscriptionId, int maxResultCount, int skipCount)
        {
            return _unitOfWorkManager.InTenantAsync<IPagedResult<WebhookSendAttempt>>(tenantId, async () =>
            {
                var query = _webhookSendAttemptRepository.GetAllIncluding(a => a.WebhookEvent)
                    .Where(a => a.WebhookSubscriptionId == subscriptionId);
                var totalCount = await AsyncQueryableExecuter.CountAsync(query);
                var items = await AsyncQueryableExecuter.ToListAsync(query.OrderByDescending(a => a.CreationTime).Skip(skipCount).Take(maxResultCount));
                return new PagedResultDto<WebhookSendAttempt>(totalCount, items);
            });
        }

        [UnitOfWork]
        public virtual Task<List<WebhookSendAttempt>> GetAllSendAttemptsByWebhookEventIdAsync(int? tenantId, Guid webhookEventId)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, () => AsyncQueryableExecuter.ToListAsync(_webhookSendAttemptRepository.GetAll()
                .Where(a => a.WebhookEventId == webhookEventId)
                .OrderByDescending(a => a.CreationTime)));
        }

        public void Insert(WebhookSendAttempt webhookSendAttempt) => AsyncHelper.RunSync(() => InsertAsync(webhookSendAttempt));

        public void Update(WebhookSendAttempt webhookSendAttempt) => AsyncHelper.RunSync(() => UpdateAsync(webhookSendAttempt));

        public void Delete(WebhookSendAttempt webhookSendAttempt) => AsyncHelper.RunSync(() => DeleteAsync(webhookSendAttempt));

        public WebhookSendAttempt Get(int? tenantId, Guid id) => AsyncHelper.RunSync(() => GetAsync(tenantId, id));

        public int GetSendAttemptCount(int? tenantId, Guid webhookId, Guid webhookSubscriptionId) => AsyncHelper.RunSync(() => GetSendAttemptCountAsync(tenantId, webhookId, webhookSubscriptionId));

        public IPagedResult<WebhookSendAttempt> GetAllSendAttemptsBySubscriptionAsPagedList(int? tenantId, Guid subscriptionId, int maxResultCount, int skipCount) => AsyncHelper.RunSync(() => GetAllSendAttemptsBySubscriptionAsPagedListAsync(tenantId, subscriptionId, maxResultCount, skipCount));

        public List<WebhookSendAttempt> GetAllSendAttemptsByWebhookEventId(int? tenantId, Guid webhookEventId) => AsyncHelper.RunSync(() => GetAllSendAttemptsByWebhookEventIdAsync(tenantId, webhookEventId));
    }
}
