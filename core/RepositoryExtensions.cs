/*
 * Adds two helpers to ABP repositories. One is an async existence check that Entity Framework Core
 * runs against the database. The other is a bulk update that copies chosen member values onto
 * every matching entity in memory.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance
{
    public static class RepositoryExtensions
    {
        public static Task<bool> AnyAsync<TEntity, TPrimaryKey>(this IRepository<TEntity, TPrimaryKey> repository, Expression<Func<TEntity, bool>> predicate)
            where TEntity : class, IEntity<TPrimaryKey>
        {
            // The check runs as a single query over the repository's queryable, and no entities
            // are loaded.
            return EntityFrameworkQueryableExtensions.AnyAsync(repository.GetAll(), predicate);
        }

        /// <summary>
        /// Gives every entity that the predicate selects the values of the members that updateFactory sets
        /// (cm => new ChatMessage { ReceiverReadState = ... }); they are saved with the unit of work.
        /// </summary>
        public static async Task<int> UpdateAsync<TEntity, TPrimaryKey>(this IRepository<TEntity, TPrimaryKey> repository,
            Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateFactory)
            where TEntity : class, IEntity<TPrimaryKey>
        {
            // The factory body must be an object initializer, or this cast throws. Each bound
            // member must also be a property, or the second cast throws. Only the members named in
            // the initializer are later copied.
            var properties = ((MemberInitExpression)updateFactory.Body).Bindings.Select(b => (PropertyInfo)b.Member).ToList();
            // The expression is compiled once and then reused for every entity.
            var update = updateFactory.Compile();
            // All matching entities are loaded into memory. The changes are not written here; they
            // rely on the unit of work tracking the loaded entities.
            var entities = await repository.GetAllListAsync(predicate);
            foreach (var entity in entities)
            {
                // The factory builds a new object from each entity. Only the bound properties are
                // copied back, so the other members of that object are discarded.
                var values = update(entity);
                foreach (var property in properties)
                {
                    property.SetValue(entity, property.GetValue(values));
                }
            }

            // This counts matches, not changed rows. For example, three matching messages give
            // three factory calls and a result of 3, even if their values were already equal.
            return entities.Count;
        }
    }
}
