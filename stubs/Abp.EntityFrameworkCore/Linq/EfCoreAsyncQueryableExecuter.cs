// Stand-in for Abp.EntityFrameworkCore's async queryable executer: runs queries with EF Core's async operators.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abp.Linq;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore.Linq
{
    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter
    {
        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.CountAsync(cancellationToken);
        }

        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.ToListAsync(cancellationToken);
        }

        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.FirstOrDefaultAsync(cancellationToken);
        }

        public Task<bool> AnyAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default)
        {
            return queryable.AnyAsync(cancellationToken);
        }
    }
}
