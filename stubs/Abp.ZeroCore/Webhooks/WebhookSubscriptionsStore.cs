// Stand-in for Abp.ZeroCore's webhook subscription store: the subscriptions kept in their table through a
// repository. A subscription's webhooks are a JSON list in the row; the webhook-name look-ups take active ones only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Threading;

namespace Abp.Webhooks
{
    public class WebhookSubscriptionsStore : IWebhookSubscriptionsStore, ITransientDependency
    {
        private readonly IRepository<WebhookSubscriptionInfo, Guid> _webhookSubscriptionRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public WebhookSubscriptionsStore(IRepository<WebhookSubscriptionInfo, Guid> webhookSubscriptionRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _webhookSubscriptionRepository = webhookSubscriptionRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        [UnitOfWork]
        public virtual async Task<WebhookSubscriptionInfo> GetAsync(Guid id)
        {
            using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                return await _webhookSubscriptionRepository.GetAsync(id);
            }
        }

        [UnitOfWork]
        public virtual Task InsertAsync(WebhookSubscriptionInfo webhookSubscription)
        {
            return _unitOfWorkManager.SaveInTenantAsync(webhookSubscription.TenantId, () => _webhookSubscriptionRepository.InsertAsync(webhookSubscription));
        }

        [UnitOfWork]
        public virtual Task UpdateAsync(WebhookSubscriptionInfo webhookSubscription)
        {
            return _unitOfWorkManager.SaveInTenantAsync(webhookSubscription.TenantId, () => _webhookSubscriptionRepository.UpdateAsync(webhookSubscription));
        }

        [UnitOfWork]
        public virtual async Task DeleteAsync(Guid id)
        {
            using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                await _webhookSubscriptionRepository.DeleteAsync(id);
                await _unitOfWorkManager.Current.SaveChangesAsync();
            }
        }

        [UnitOfWork]
        public virtual Task<List<WebhookSubscriptionInfo>> GetAllSubscriptionsAsync(int? tenantId)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, () => _webhookSubscriptionRepository.GetAllListAsync(s => s.TenantId == tenantId));
        }

        public virtual async Task<List<WebhookSubscriptionInfo>> GetAllSubscriptionsAsync(int? tenantId, string webhookName)
        {
            return (await GetAllSubscriptionsAsync(tenantId)).Where(s => s.IsActive && s.IsSubscribed(webhookName)).ToList();
        }

        public virtual async Task<List<WebhookSubscriptionInfo>> GetAllSubscriptionsOfTenantsAsync(int?[] tenantIds)
        {
            var subscriptions = new List<WebhookSubscriptionInfo>();
            foreach (var tenantId in tenantIds)
            {
                subscriptions.AddRange(await GetAllSubscriptionsAsync(tenantId));
            }

            return subscriptions;
        }

        public virtual async Task<List<WebhookSubscriptionInfo>> GetAllSubscriptionsOfTenantsAsync(int?[] tenantIds, string webhookName)
        {
            return (await GetAllSubscriptionsOfTenantsAsync(tenantIds)).Where(s => s.IsActive && s.IsSubscribed(webhookName)).ToList();
        }

        public virtual async Task<bool> IsSubscribedAsync(int? tenantId, string webhookName)
        {
            return (await GetAllSubscriptionsAsync(tenantId, webhookName)).Any();
        }

        public WebhookSubscriptionInfo Get(Guid id) => AsyncHelper.RunSync(() => GetAsync(id));

        public void Insert(WebhookSubscriptionInfo webhookSubscription) => AsyncHelper.RunSync(() => InsertAsync(webhookSubscription));

        public void Update(WebhookSubscriptionInfo webhookSubscription) => AsyncHelper.RunSync(() => UpdateAsync(webhookSubscription));

        public void Delete(Guid id) => AsyncHelper.RunSync(() => DeleteAsync(id));

        public List<WebhookSubscriptionInfo> GetAllSubscriptions(int? tenantId) => AsyncHelper.RunSync(() => GetAllSubscriptionsAsync(tenantId));

        public List<WebhookSubscriptionInfo> GetAllSubscriptions(int? tenantId, string webhookName) => AsyncHelper.RunSync(() => GetAllSubscriptionsAsync(tenantId, webhookName));

        public List<WebhookSubscriptionInfo> GetAllSubscriptionsOfTenants(int?[] tenantIds) => AsyncHelper.RunSync(() => GetAllSubscriptionsOfTenantsAsync(tenantIds));

        public List<WebhookSubscriptionInfo> GetAllSubscriptionsOfTenants(int?[] tenantIds, string webhookName) => AsyncHelper.RunSync(() => GetAllSubscriptionsOfTenantsAsync(tenantIds, webhookName));

        public bool IsSubscribed(int? tenantId, string webhookName) => AsyncHelper.RunSync(() => IsSubscribedAsync(tenantId, webhookName));
    }
}
