// Stand-in for Abp.ZeroCore's entity history store: a change set with its entity and property
// changes is written in a unit of work of its own under the change set's tenant.
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Abp.EntityHistory
{
    public class EntityHistoryStore : IEntityHistoryStore, ITransientDependency
    {
        private readonly IRepository<EntityChangeSet, long> _changeSetRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public EntityHistoryStore(IRepository<EntityChangeSet, long> changeSetRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _changeSetRepository = changeSetRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual Task SaveAsync(EntityChangeSet changeSet)
        {
            return OwnUnitOfWorkInserter.InsertAsync(_unitOfWorkManager, _changeSetRepository, changeSet.TenantId, changeSet);
        }

        public virtual void Save(EntityChangeSet changeSet)
        {
            OwnUnitOfWorkInserter.Insert(_unitOfWorkManager, _changeSetRepository, changeSet.TenantId, changeSet);
        }
    }
}
