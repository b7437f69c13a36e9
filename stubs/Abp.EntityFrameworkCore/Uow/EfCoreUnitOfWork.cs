// Stand-in for Abp.EntityFrameworkCore's unit of work: one DbContext per type and connection
// string, all sharing one transaction per connection string; saved and committed on Complete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Abp.Transactions.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Abp.EntityFrameworkCore.Uow
{
    public class EfCoreUnitOfWork : UnitOfWorkBase
    {
        private readonly Dictionary<string, DbContext> _activeDbContexts = new();
        private readonly Dictionary<string, IDbContextTransaction> _transactions = new();
        private readonly IDbContextResolver _dbContextResolver;
        private readonly IIocResolver _iocResolver;

        public EfCoreUnitOfWork(
            IDbContextResolver dbContextResolver,
            IIocResolver iocResolver,
            IConnectionStringResolver connectionStringResolver,
            IUnitOfWorkDefaultOptions defaultOptions,
            IUnitOfWorkFilterExecuter filterExecuter)
            : base(connectionStringResolver, defaultOptions, filterExecuter)
        {
            _dbContextResolver = dbContextResolver;
            _iocResolver = iocResolver;
        }

        public IReadOnlyList<DbContext> GetAllActiveDbContexts()
        {
            return _activeDbContexts.Values.ToList();
        }

        public virtual TDbContext GetOrCreateDbContext<TDbContext>(MultiTenancySides? multiTenancySide = null)
            where TDbContext : DbContext
        {
            var args = new ConnectionStringResolveArgs(multiTenancySide);
            args["DbContextType"] = typeof(TDbContext);
            var connectionString = ResolveConnectionString(args);
            var key = typeof(TDbContext).FullName + "#" + connectionString;

            if (_activeDbContexts.TryGetValue(key, out var existing))
            {
                return (TDbContext)existing;
            }

            TDbContext dbContext;
            if (Options.IsTransactional == true)
            {
                if (_transactions.TryGetValue(connectionString, out var transaction))
                {
                    dbContext = _dbContextResolver.Resolve<TDbContext>(connectionString, transaction.GetDbTransaction().Connection);
                    dbContext.Database.UseTransaction(transaction.GetDbTransaction());
                }
                else
                {
                    dbContext = _dbContextResolver.Resolve<TDbContext>(connectionString, null);
                    _transactions[connectionString] = Options.IsolationLevel.HasValue
                        ? dbContext.Database.BeginTransaction(Options.IsolationLevel.Value.ToSystemDataIsolationLevel())
                        : dbContext.Database.BeginTransaction();
                }
            }
            else
            {
                dbContext = _dbContextResolver.Resolve<TDbContext>(connectionString, null);
            }

            // Abp.EntityFrameworkCore's unit of work applies the timeout only after checking that
            // the database is relational. This stub has no such check, so with a timeout set and a
            // provider that is not relational, such as the in-memory one, the relational
            // GetCommandTimeout call throws.
            if (Options.Timeout.HasValue && !dbContext.Database.GetCommandTimeout().HasValue)
            {
                dbContext.Database.SetCommandTimeout((int)Options.Timeout.Value.TotalSeconds);
            }

            _activeDbContexts[key] = dbContext;
            return dbContext;
        }

        public override void SaveChanges()
        {
            foreach (var dbContext in GetAllActiveDbContexts())
            {
                dbContext.SaveChanges();
            }
        }

        public override async Task SaveChangesAsync()
        {
            foreach (var dbContext in GetAllActiveDbContexts())
            {
                await dbContext.SaveChangesAsync();
            }
        }

        protected override void CompleteUow()
        {
            SaveChanges();
            foreach (var transaction in _transactions.Values)
            {
                transaction.Commit();
            }
        }

        protected override async Task CompleteUowAsync()
        {
            await SaveChangesAsync();
            foreach (var transaction in _transactions.Values)
            {
                await transaction.CommitAsync();
            }
        }

        protected override void DisposeUow()
        {
            foreach (var transaction in _transactions.Values)
            {
                transaction.Dispose();
            }

            foreach (var dbContext in _activeDbContexts.Values)
            {
                _iocResolver.Release(dbContext);
            }

            _transactions.Clear();
            _activeDbContexts.Clear();
        }
    }
}
