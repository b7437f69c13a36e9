/*
 * Base class for the application's EF Core repositories. It fixes the context to
 * ComplianceDbContext and exposes that context and the active unit of work's tenant.
 */
using Abp.Dependency;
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

        /// <summary>
        /// Fetches the context provider from the static IocManager, for repositories that are
        /// created without constructor injection.
        /// </summary>
        protected ComplianceRepositoryBase() : this(IocManager.Instance.Resolve<IDbContextProvider<ComplianceDbContext>>())
        {
        }

        public ComplianceDbContext GetContext()
        {
            // Returns the context that the current unit of work holds, for queries the repository
            // methods do not cover.
            return Context;
        }

        /// <summary>
        /// The tenant of the current unit of work.
        /// </summary>
        public int? GetCurrentTenantId()
        {
            // The value comes from the active unit of work, so a tenant switch made inside that
            // unit is reflected here.
            return UnitOfWorkManager.Current.GetTenantId();
        }
    }
}
