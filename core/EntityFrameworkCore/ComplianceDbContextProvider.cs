using System;
using System.Threading;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    /// <summary>
    /// Lends the current unit of work's context (of the current tenant, or of the tenant given); disposing a lent
    /// context gives it back and leaves it to the unit of work, so that the caller's queries, its repositories and
    /// the unit of work's save share one context.
    /// </summary>
    public class ComplianceDbContextProvider : ITransientDependency
    {
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public ComplianceDbContextProvider(IDbContextProvider<ComplianceDbContext> dbContextProvider, IUnitOfWorkManager unitOfWorkManager)
        {
            _dbContextProvider = dbContextProvider;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public ComplianceDbContext GetDbContext()
        {
            return _dbContextProvider.GetDbContext().Lend();
        }

        public ComplianceDbContext GetDbContext(int tenantId)
        {
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                return GetDbContext();
            }
        }
    }

    public partial class ComplianceDbContext : IDisposable
    {
        private int _lent;

        internal ComplianceDbContext Lend()
        {
            Interlocked.Increment(ref _lent);
            return this;
        }

        void IDisposable.Dispose()
        {
            if (Interlocked.Decrement(ref _lent) >= 0)
            {
                return;
            }

            Interlocked.Exchange(ref _lent, 0);
            base.Dispose();
        }
    }
}
