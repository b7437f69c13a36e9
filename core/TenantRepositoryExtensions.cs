/*
 * Extension methods that run repository calls in a chosen tenant's data and that derive tenant
 * ids. Each data method opens the current unit of work's tenant scope, awaits the repository call
 * inside it, and leaves the scope on dispose, which restores the previous tenant. These methods
 * therefore need an active unit of work. HardDeleteAsync skips the repository and deletes through
 * the Entity Framework context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.ObjectMapping;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People;

namespace Peltafen.Compliance
{
    /// <summary>
    /// A repository's calls on the data of a given tenant: each runs with the unit of work set to that tenant.
    /// </summary>
    public static class TenantRepositoryExtensions
    {
        public static async Task<T> FirstOrDefaultAsync<T>(this IRepository<T, long> repository, int tenantId, long? id)
            where T : class, IEntity<long>
        {
            // The await stays inside the using, so the query runs while the tenant is switched.
            // Returning the task unawaited would restore the tenant before the query ran.
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // A null id returns null without querying.
                return id == null ? null : await repository.FirstOrDefaultAsync(x => x.Id == id.Value);
            }
        }

        public static async Task<T> FirstOrDefaultAsync<T>(this IRepository<T, long> repository, int tenantId, Expression<Func<T, bool>> predicate)
            where T : class, IEntity<long>
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                return await repository.FirstOrDefaultAsync(predicate);
            }
        }

        public static async Task<T> UpdateAsync<T>(this IRepository<T, long> repository, int tenantId, T entity)
            where T : class, IEntity<long>
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // The update runs inside the tenant scope and returns the entity the repository
                // gives back.
                return await repository.UpdateAsync(entity);
            }
        }

        public static async Task DeleteAsync<T>(this IRepository<T, long> repository, int tenantId, T entity)
            where T : class, IEntity<long>
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // The delete goes through the repository, so ABP's soft delete applies to entities
                // that support it.
                await repository.DeleteAsync(entity);
            }
        }

        /// <summary>
        /// Deletes the row itself, whether or not the entity is soft-deleted.
        /// </summary>
        public static async Task HardDeleteAsync<T>(this IRepository<T, long> repository, int tenantId, T entity)
            where T : class, IEntity<long>
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // The delete uses the current unit of work's context directly.
                var context = CurrentUnitOfWork.GetDbContext<ComplianceDbContext>();
                // Detaching stops the context from saving its own change for this instance after
                // the row is gone, such as a soft-delete update.
                context.Entry(entity).State = EntityState.Detached;
                // IgnoreQueryFilters drops the global filters, so soft-deleted rows still match.
                // ExecuteDeleteAsync sends the delete at once, outside SaveChanges.
                await context.Set<T>().IgnoreQueryFilters().Where(x => x.Id == entity.Id).ExecuteDeleteAsync();
            }
        }

        public static async Task<long> InsertOrUpdateAndGetIdAsync<T>(this IRepository<T, long> repository, T entity, int tenantId)
            where T : class, IEntity<long>
        {
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // Inserts or updates by the entity's state and returns its id, which is newly set
                // for an insert.
                return await repository.InsertOrUpdateAndGetIdAsync(entity);
            }
        }

        /// <summary>
        /// The entities of the context's table that the predicate selects.
        /// </summary>
        public static IQueryable<T> GetAllIncluding<T>(this IRepository<T, long> repository, ComplianceDbContext context, Expression<Func<T, bool>> predicate)
            where T : class, IEntity<long>
        {
            // The query is built on the given context rather than the repository, and it runs only
            // when enumerated.
            return context.Set<T>().Where(predicate);
        }

        /// <summary>
        /// The tenant whose data an id of the current request is read in: the current unit of work's (the session's).
        /// </summary>
        public static int ToTenantId(this long id)
        {
            // Takes the tenant of the active unit of work, or the session's tenant when there is
            // no unit of work or it has no tenant. For example, 42L.ToTenantId() while tenant 3 is
            // current gives 3.
            return CurrentUnitOfWork?.GetTenantId() ?? IocManager.Instance.Resolve<IAbpSession>().GetTenantId();
        }

        public static int ToTenantId(this long? id)
        {
            // A null id becomes 0 and takes the same path, so the result is unchanged.
            return id.GetValueOrDefault().ToTenantId();
        }

        public static int ToTenantId(this IMustHaveTenant entity)
        {
            // Reads the entity's own tenant id, with no unit of work involved.
            return entity.TenantId;
        }

        public static PersonDto2 MapPersonDto2(this Person person, IObjectMapper objectMapper)
        {
            // Lets the mapping be chained from a Person, using the mapper that is passed in.
            return objectMapper.Map<PersonDto2>(person);
        }

        /// <summary>
        /// Resolved from the static container on every access. It is null outside a unit of work,
        /// and the ?. in ToTenantId allows for that.
        /// </summary>
        private static IActiveUnitOfWork CurrentUnitOfWork => IocManager.Instance.Resolve<IUnitOfWorkManager>().Current;
    }
}
