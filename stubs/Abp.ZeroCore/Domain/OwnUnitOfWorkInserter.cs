// Helper of the Abp.ZeroCore stand-in: the auditing and entity history stores write their rows in a
// unit of work of their own, under the tenant the rows belong to.
using System.Threading.Tasks;
using System.Transactions;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Abp.Domain
{
    internal static class OwnUnitOfWorkInserter
    {
        public static async Task InsertAsync<TEntity>(IUnitOfWorkManager unitOfWorkManager, IRepository<TEntity, long> repository, int? tenantId, TEntity entity)
            where TEntity : class, IEntity<long>
        {
            using (var uow = unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            {
                using (unitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    await repository.InsertAsync(entity);
                    await uow.CompleteAsync();
                }
            }
        }

        public static void Insert<TEntity>(IUnitOfWorkManager unitOfWorkManager, IRepository<TEntity, long> repository, int? tenantId, TEntity entity)
            where TEntity : class, IEntity<long>
        {
            using (var uow = unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            {
                using (unitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    repository.Insert(entity);
                    uow.Complete();
                }
            }
        }
    }
}
