// Stand-in for Abp.EntityFrameworkCore's IDbContextProvider: hands out the current unit of work's context.
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore
{
    public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        TDbContext GetDbContext();

        TDbContext GetDbContext(MultiTenancySides? multiTenancySide);

        Task<TDbContext> GetDbContextAsync();
    }

    public class UnitOfWorkDbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        private readonly ICurrentUnitOfWorkProvider _currentUnitOfWorkProvider;

        public UnitOfWorkDbContextProvider(ICurrentUnitOfWorkProvider currentUnitOfWorkProvider)
        {
            _currentUnitOfWorkProvider = currentUnitOfWorkProvider;
        }

        public TDbContext GetDbContext()
        {
            return GetDbContext(null);
        }

        public Task<TDbContext> GetDbContextAsync()
        {
            return Task.FromResult(GetDbContext());
        }

        public TDbContext GetDbContext(MultiTenancySides? multiTenancySide)
        {
            // With no current unit of work this stub throws AbpException; ABP's provider fails
            // there with an ArgumentNullException from its GetDbContext extension.
            var unitOfWork = _currentUnitOfWorkProvider.Current
                ?? throw new AbpException("A DbContext can only be used inside a unit of work.");
            return ((EfCoreUnitOfWork)unitOfWork).GetOrCreateDbContext<TDbContext>(multiTenancySide);
        }
    }
}
