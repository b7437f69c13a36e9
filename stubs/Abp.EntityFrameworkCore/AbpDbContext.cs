// Stand-in for Abp.EntityFrameworkCore's AbpDbContext: soft-delete and tenant query filters that
// follow the current unit of work, tenant and audit fields filled on save, and the entity history of
// each save recorded.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Uow;
using Abp.EntityHistory;
using Abp.Runtime.Session;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext : DbContext
    {
        private static readonly MethodInfo ConfigureFiltersMethod =
            typeof(AbpDbContext).GetMethod(nameof(ConfigureFilters), BindingFlags.Instance | BindingFlags.NonPublic);

        protected AbpDbContext(DbContextOptions options) : base(options)
        {
            AbpSession = NullAbpSession.Instance;
        }

        public IAbpSession AbpSession { get; set; }

        public ICurrentUnitOfWorkProvider CurrentUnitOfWorkProvider { get; set; }

        public EntityHistoryHelper EntityHistoryHelper { get; set; }

        protected virtual int? CurrentTenantId => CurrentUnitOfWorkProvider?.Current != null
            ? CurrentUnitOfWorkProvider.Current.GetTenantId()
            : AbpSession.TenantId;

        protected virtual bool IsSoftDeleteFilterEnabled => IsFilterEnabled(AbpDataFilters.SoftDelete);

        protected virtual bool IsMayHaveTenantFilterEnabled => IsFilterEnabled(AbpDataFilters.MayHaveTenant);

        protected virtual bool IsMustHaveTenantFilterEnabled => CurrentTenantId != null && IsFilterEnabled(AbpDataFilters.MustHaveTenant);

        private bool IsFilterEnabled(string filterName)
        {
            return CurrentUnitOfWorkProvider?.Current?.IsFilterEnabled(filterName) == true;
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(t => t.BaseType == null && !t.IsOwned()).ToList())
            {
                ConfigureFiltersMethod.MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
            }
        }

        protected void ConfigureFilters<TEntity>(ModelBuilder modelBuilder) where TEntity : class
        {
            Expression<Func<TEntity, bool>> filter = null;

            if (typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity)))
            {
                filter = e => !IsSoftDeleteFilterEnabled || !((ISoftDelete)e).IsDeleted;
            }

            if (typeof(IMayHaveTenant).IsAssignableFrom(typeof(TEntity)))
            {
                filter = And(filter, e => !IsMayHaveTenantFilterEnabled || ((IMayHaveTenant)e).TenantId == CurrentTenantId);
            }

            if (typeof(IMustHaveTenant).IsAssignableFrom(typeof(TEntity)))
            {
                filter = And(filter, e => !IsMustHaveTenantFilterEnabled || ((IMustHaveTenant)e).TenantId == CurrentTenantId);
            }

            if (filter != null)
            {
                modelBuilder.Entity<TEntity>().HasQueryFilter(filter);
            }
        }

        private static Expression<Func<T, bool>> And<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            if (left == null)
            {
                return right;
            }

            var body = new ParameterReplacer(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), left.Parameters);
        }

        /// <summary>
        /// Unlike ABP's AbpDbContext, this stub sends no entity change events to the event bus
        /// after the save, and a DbUpdateConcurrencyException reaches the caller as is instead of
        /// being wrapped in AbpDbConcurrencyException.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            ApplyAbpConcepts();
            var changeSet = EntityHistoryHelper?.CreateEntityChangeSet(ChangeTracker.Entries().ToList(), CurrentTenantId);
            var result = base.SaveChanges(acceptAllChangesOnSuccess);
            if (changeSet != null)
            {
                EntityHistoryHelper.Save(changeSet);
            }

            return result;
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            ApplyAbpConcepts();
            var changeSet = EntityHistoryHelper?.CreateEntityChangeSet(ChangeTracker.Entries().ToList(), CurrentTenantId);
            var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            if (changeSet != null)
            {
                await EntityHistoryHelper.SaveAsync(changeSet);
            }

            return result;
        }

        protected virtual void ApplyAbpConcepts()
        {
            var userId = AbpSession.UserId;
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        ApplyConceptsForAddedEntity(entry, userId);
                        break;
                    case EntityState.Modified:
                        ApplyConceptsForModifiedEntity(entry, userId);
                        break;
                    case EntityState.Deleted:
                        ApplyConceptsForDeletedEntity(entry, userId);
                        break;
                }
            }
        }

        /// <summary>
        /// ABP gives a new entity with a Guid key and an empty Id a generated Guid, and throws
        /// AbpException when an IMustHaveTenant entity keeps TenantId 0 with no current tenant;
        /// this stub does neither and saves the 0.
        /// </summary>
        protected virtual void ApplyConceptsForAddedEntity(EntityEntry entry, long? userId)
        {
            var entity = entry.Entity;
            if (entity is IMustHaveTenant mustHaveTenant && mustHaveTenant.TenantId == 0 && CurrentTenantId.HasValue)
            {
                mustHaveTenant.TenantId = CurrentTenantId.Value;
            }

            if (entity is IMayHaveTenant mayHaveTenant && mayHaveTenant.TenantId == null)
            {
                mayHaveTenant.TenantId = CurrentTenantId;
            }

            if (entity is IHasCreationTime hasCreationTime && hasCreationTime.CreationTime == default)
            {
                hasCreationTime.CreationTime = Clock.Now;
            }

            if (entity is ICreationAudited creationAudited && creationAudited.CreatorUserId == null)
            {
                creationAudited.CreatorUserId = userId;
            }
        }

        protected virtual void ApplyConceptsForModifiedEntity(EntityEntry entry, long? userId)
        {
            var entity = entry.Entity;
            if (entity is IHasModificationTime hasModificationTime)
            {
                hasModificationTime.LastModificationTime = Clock.Now;
            }

            if (entity is IModificationAudited modificationAudited)
            {
                modificationAudited.LastModifierUserId = userId;
            }

            if (entity is ISoftDelete softDelete && softDelete.IsDeleted && entry.Property(nameof(ISoftDelete.IsDeleted)).IsModified)
            {
                SetDeletionAuditProperties(entity, userId);
            }
        }

        /// <summary>
        /// ABP reloads the entry from the database before turning the delete into a soft delete, so
        /// other unsaved edits to the entity are dropped; here they are saved together with
        /// IsDeleted.
        /// </summary>
        protected virtual void ApplyConceptsForDeletedEntity(EntityEntry entry, long? userId)
        {
            if (entry.Entity is not ISoftDelete softDelete)
            {
                return;
            }

            entry.State = EntityState.Modified;
            softDelete.IsDeleted = true;
            SetDeletionAuditProperties(entry.Entity, userId);
        }

        private static void SetDeletionAuditProperties(object entity, long? userId)
        {
            if (entity is IHasDeletionTime hasDeletionTime && hasDeletionTime.DeletionTime == null)
            {
                hasDeletionTime.DeletionTime = Clock.Now;
            }

            if (entity is IDeletionAudited deletionAudited && deletionAudited.DeleterUserId == null)
            {
                deletionAudited.DeleterUserId = userId;
            }
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
