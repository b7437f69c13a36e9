using System.Linq;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// The query with its included navigations read through the context's data filters, which EF applies to
        /// every included entity already.
        /// </summary>
        public static IQueryable<TEntity> IncludeFilters<TEntity>(this IQueryable<TEntity> query)
        {
            return query;
        }
    }
}
