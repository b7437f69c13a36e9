/*
 * Adds to ABP repositories a way to load every entity into an array.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;

namespace Peltafen.Compliance.Data.Repos
{
    public static class RepositoryQueryExtensions
    {
        public static async Task<TEntity[]> ToArrayAsync<TEntity, TPrimaryKey>(this IRepository<TEntity, TPrimaryKey> repository)
            where TEntity : class, IEntity<TPrimaryKey>
        {
            // The whole list is awaited and held in memory before it is copied to an array;
            // nothing is paged.
            return (await repository.GetAllListAsync()).ToArray();
        }
    }
}
