using Abp.Domain.Entities;
using Abp.EntityFrameworkCore;
using Abp.EntityFrameworkCore.Repositories;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    public abstract class ComplianceRepositoryBase<TEntity, TPrimaryKey> : EfCoreRepositoryBase<ComplianceDbContext, TEntity, TPrimaryKey>
        where TEntity : class, IEntity<TPrimaryKey>
    {
        protected ComplianceRepositoryBase(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }
}
