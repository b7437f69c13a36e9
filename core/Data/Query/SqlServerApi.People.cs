/*
 * Adds typed row lookups over the people and company tables to the raw data access, plus a
 * blocking way to run a SQL statement. Each repository property builds a new SqlRepository on
 * every read. Every such SqlRepository shares the one lazily made DbContext.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.People;

namespace Peltafen.Compliance.Data.Query
{
    public partial class SqlServerApi
    {
        public SqlRepository<Person> PeopleRepository => new SqlRepository<Person>(DbContext, "base_persons");

        public SqlRepository<Empresa> BaseCompaniesRepository => new SqlRepository<Empresa>(DbContext, "base_companies");

        public int ExecuteSql(string sql)
        {
            // Blocks the caller until the statement finishes, then returns the affected row count
            // the command reports.
            return ExecuteNonQueryAsync(sql).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The rows of an entity's table that meet a condition written in SQL; FirstOrDefaultByCondition leaves out
    /// deleted rows, FindByCondition does not.
    /// </summary>
    public class SqlRepository<TEntity> where TEntity : class, ISoftDelete
    {
        private readonly DbContext _context;
        private readonly string _table;

        public SqlRepository(DbContext context, string table)
        {
            _context = context;
            _table = table;
        }

        public IEnumerable<TEntity> FindByCondition(string condition)
        {
            return Query(condition).ToList();
        }

        public TEntity FirstOrDefaultByCondition(string condition)
        {
            // EF Core composes the IsDeleted filter and the single-row limit onto the raw SQL. The
            // condition therefore sees every row, and only the first non-deleted match comes back.
            return Query(condition).Where(e => !e.IsDeleted).FirstOrDefault();
        }

        public TEntity FirstOrDefault(long id)
        {
            // Ignores query filters, so a soft-deleted row is also found; the key is read through
            // the property named "Id" as a long.
            return _context.Set<TEntity>().IgnoreQueryFilters().FirstOrDefault(e => EF.Property<long>(e, "Id") == id);
        }

        private IQueryable<TEntity> Query(string condition)
        {
            // The condition text becomes the WHERE clause as given. Global query filters are
            // turned off and rows are not tracked, so changes made to returned rows are not saved
            // by SaveChanges.
            return _context.Set<TEntity>().FromSqlRaw($"SELECT * FROM {_table} WHERE {condition}").IgnoreQueryFilters().AsNoTracking();
        }
    }
}
