// Stand-in for Abp.EntityFrameworkCore's unit of work extensions: the DbContexts of an active EF unit of work.
using System.Collections.Generic;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore.Uow
{
    public static class UnitOfWorkExtensions
    {
        public static TDbContext GetDbContext<TDbContext>(this IActiveUnitOfWork unitOfWork, MultiTenancySides? multiTenancySide = null)
            where TDbContext : DbContext
        {
            return ((EfCoreUnitOfWork)unitOfWork).GetOrCreateDbContext<TDbContext>(multiTenancySide);
        }

        public static IReadOnlyList<DbContext> GetAllActiveDbContexts(this IActiveUnitOfWork unitOfWork)
        {
            return ((EfCoreUnitOfWork)unitOfWork).GetAllActiveDbContexts();
        }
    }
}
