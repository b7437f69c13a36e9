// Stand-in for Abp.ZeroCore's webhook event store: the events kept in their table through a repository.
using System;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Threading;

namespace Abp.Webhooks
{
    public class WebhookEventStore : IWebhookEventStore, ITransientDependency
    {
        private readonly IRepository<WebhookEvent, Guid> _webhookEventRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public WebhookEventStore(IRepository<WebhookEvent, Guid> webhookEventRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _webhookEventRepository = webhookEventRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        [UnitOfWork]
        public virtual Task<Guid> InsertAndGetIdAsync(WebhookEvent webhookEvent)
        {
            return _unitOfWorkManager.InTenantAsync(webhookEvent.TenantId, () => _webhookEventRepository.InsertAndGetIdAsync(webhookEvent));
        }

        [UnitOfWork]
        public virtual Task<WebhookEvent> GetAsync(int? tenantId, Guid id)
        {
            return _unitOfWorkManager.InTenantAsync(tenantId, () => _webhookEventRepository.GetAsync(id));
        }

        public Guid InsertAndGetId(WebhookEvent webhookEvent) => AsyncHelper.RunSync(() => InsertAndGetIdAsync(webhookEvent));

        public WebhookEvent Get(int? tenantId, Guid id) => AsyncHelper.RunSync(() => GetAsync(tenantId, id));
    }
}
