// Stand-in for Abp.EntityFrameworkCore's generic repository: IRepository over the current unit of
// work's DbContext, with explicit loading of navigation properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore.Repositories
{
    public class EfCoreRepositoryBase<TDbContext, TEntity, TPrimaryKey> : AbpRepositoryBase<TEntity, TPrimaryKey>,
        ISupportsExplicitLoading<TEntity, TPrimaryKey>
        where TEntity : class, IEntity<TPrimaryKey>
        where TDbContext : DbContext
    {
        private readonly IDbContextProvider<TDbContext> _dbContextProvider;

        public EfCoreRepositoryBase(IDbContextProvider<TDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        public virtual TDbContext Context => _dbContextProvider.GetDbContext(MultiTenancySide);

        public virtual DbSet<TEntity> Table => Context.Set<TEntity>();

        public override IQueryable<TEntity> GetAll()
        {
            return Table;
        }

        public override Task<IQueryable<TEntity>> GetAllAsync()
        {
            return Task.FromResult(GetAll());
        }

        public override IQueryable<TEntity> GetAllIncluding(params Expression<Func<TEntity, object>>[] propertySelectors)
        {
            IQueryable<TEntity> query = Table;
            foreach (var propertySelector in propertySelectors ?? Array.Empty<Expression<Func<TEntity, object>>>())
            {
                query = query.Include(propertySelector);
            }

            return query;
        }

        public override Task<List<TEntity>> GetAllListAsync()
        {
            return GetAll().ToListAsync(CancellationTokenProvider.Token);
        }

        public override Task<List<TEntity>> GetAllListAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().Where(predicate).ToListAsync(CancellationTokenProvider.Token);
        }

        public override async Task<TEntity> GetAsync(TPrimaryKey id)
        {
            return await FirstOrDefaultAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        public override Task<TEntity> SingleAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().SingleAsync(predicate, CancellationTokenProvider.Token);
        }

        public override Task<TEntity> FirstOrDefaultAsync(TPrimaryKey id)
        {
            return GetAll().FirstOrDefaultAsync(CreateEqualityExpressionForId(id), CancellationTokenProvider.Token);
        }

        /// <summary>
        /// Binds Id by its exact case, as an entity may also have a column named ID.
        /// </summary>
        protected override Expression<Func<TEntity, bool>> CreateEqualityExpressionForId(TPrimaryKey id)
        {
            var entity = Expression.Parameter(typeof(TEntity));
            Expression<Func<TPrimaryKey>> value = () => id;
            return Expression.Lambda<Func<TEntity, bool>>(
                Expression.Equal(Expression.Property(entity, typeof(TEntity).GetProperty(nameof(IEntity<TPrimaryKey>.Id))), value.Body), entity);
        }

        public override Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().FirstOrDefaultAsync(predicate, CancellationTokenProvider.Token);
        }

        public override TEntity Insert(TEntity entity)
        {
            return Table.Add(entity).Entity;
        }

        public override Task<TEntity> InsertAsync(TEntity entity)
        {
            // Unlike ABP's repository, which calls DbSet.AddAsync with the cancellation token,
            // this stub adds the entity synchronously through Insert and never observes a token;
            // in EF Core the two differ only when an async value generator, such as HiLo, has to
            // fetch keys from the database while adding.
            return Task.FromResult(Insert(entity));
        }

        public override TPrimaryKey InsertAndGetId(TEntity entity)
        {
            entity = Insert(entity);
            if (entity.IsTransient())
            {
                Context.SaveChanges();
            }

            return entity.Id;
        }

        public override async Task<TPrimaryKey> InsertAndGetIdAsync(TEntity entity)
        {
            entity = Insert(entity);
            if (entity.IsTransient())
            {
                await Context.SaveChangesAsync(CancellationTokenProvider.Token);
            }

            return entity.Id;
        }

        public override async Task<TPrimaryKey> InsertOrUpdateAndGetIdAsync(TEntity entity)
        {
            entity = await InsertOrUpdateAsync(entity);
            if (entity.IsTransient())
            {
                await Context.SaveChangesAsync(CancellationTokenProvider.Token);
            }

            return entity.Id;
        }

        public override TEntity Update(TEntity entity)
        {
            AttachIfNot(entity);
            Context.Entry(entity).State = EntityState.Modified;
            return entity;
        }

        public override Task<TEntity> UpdateAsync(TEntity entity)
        {
            return Task.FromResult(Update(entity));
        }

        public override void Delete(TEntity entity)
        {
            AttachIfNot(entity);
            Table.Remove(entity);
        }

        public override void Delete(TPrimaryKey id)
        {
            var entity = Table.Local.FirstOrDefault(e => EqualityComparer<TPrimaryKey>.Default.Equals(e.Id, id)) ?? FirstOrDefault(id);
            if (entity != null)
            {
                Delete(entity);
            }
        }

        public override async Task DeleteAsync(TPrimaryKey id)
        {
            var entity = Table.Local.FirstOrDefault(e => EqualityComparer<TPrimaryKey>.Default.Equals(e.Id, id)) ?? await FirstOrDefaultAsync(id);
            if (entity != null)
            {
                Delete(entity);
            }
        }

        public override async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate)
        {
            foreach (var entity in await GetAll().Where(predicate).ToListAsync(CancellationTokenProvider.Token))
            {
                Delete(entity);
            }
        }

        public override Task<int> CountAsync()
        {
            return GetAll().CountAsync(CancellationTokenProvider.Token);
        }

        public override Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().CountAsync(predicate, CancellationTokenProvider.Token);
        }

        public override Task<long> LongCountAsync()
        {
            return GetAll().LongCountAsync(CancellationTokenProvider.Token);
        }

        public override Task<long> LongCountAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return GetAll().LongCountAsync(predicate, CancellationTokenProvider.Token);
        }

        protected virtual void AttachIfNot(TEntity entity)
        {
            if (Context.Entry(entity).State == EntityState.Detached)
            {
                Table.Attach(entity);
            }
        }

        public Task EnsureCollectionLoadedAsync<TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> collectionExpression,
            CancellationToken cancellationToken) where TProperty : class
        {
            return Context.Entry(entity).Collection(collectionExpression).LoadAsync(cancellationToken);
        }

        public void EnsureCollectionLoaded<TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> collectionExpression,
            CancellationToken cancellationToken) where TProperty : class
        {
            Context.Entry(entity).Collection(collectionExpression).Load();
        }

        public Task EnsurePropertyLoadedAsync<TProperty>(TEntity entity, Expression<Func<TEntity, TProperty>> propertyExpression,
            CancellationToken cancellationToken) where TProperty : class
        {
            return Context.Entry(entity).Reference(propertyExpression).LoadAsync(cancellationToken);
        }

        public void EnsurePropertyLoaded<TProperty>(TEntity entity, Expression<Func<TEntity, TProperty>> propertyExpression,
            CancellationToken cancellationToken) where TProperty : class
        {
            Context.Entry(entity).Reference(propertyExpression).Load();
        }
    }

    public class EfCoreRepositoryBase<TDbContext, TEntity> : EfCoreRepositoryBase<TDbContext, TEntity, int>, IRepository<TEntity>
        where TEntity : class, IEntity<int>
        where TDbContext : DbContext
    {
        public EfCoreRepositoryBase(IDbContextProvider<TDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }
}
