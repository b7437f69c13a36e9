/*
 * Lets a context be bound to one tenant for maintenance and run bulk updates of customers in the
 * database. The maintenance constructor records the tenant, which then replaces the tenant ABP's
 * filters use. The update method builds a QueryFilter, turns its predicates into a raw SQL
 * selection, applies its switches and the tenant, and then sets each property of a values object
 * through ExecuteUpdateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Peltafen.Compliance.Maintenance;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public partial class ComplianceDbContext
    {
        /// <summary>
        /// Null unless the maintenance constructor runs with isMaintenanceContext true; it is set
        /// only there.
        /// </summary>
        private readonly int? _maintenanceTenantId;

        /// <summary>
        /// A context on the default database that works on one tenant's rows, for the maintenance
        /// of that tenant.
        /// </summary>
        public ComplianceDbContext(AbpEfCoreConfiguration configuration, IConnectionStringResolver connectionStringResolver, int tenantId, bool isMaintenanceContext)
            : this((DbContextOptions<ComplianceDbContext>)configuration.BuildOptions(typeof(ComplianceDbContext), connectionStringResolver.GetNameOrConnectionString(new ConnectionStringResolveArgs()), null))
        {
            // When the flag is false, tenantId is ignored and the context works like one built
            // from the same options.
            if (isMaintenanceContext)
            {
                _maintenanceTenantId = tenantId;
            }
        }

        public virtual DbSet<Agent.TaskStatus> TaskStatuses { get; set; }

        public virtual DbSet<MaintenanceHistory> MaintenanceHistories { get; set; }

        public virtual DbSet<KwcSsnCustomer> KwcSsnCustomers { get; set; }

        /// <summary>
        /// A maintenance tenant takes the place of the ambient tenant in ABP's tenant filters;
        /// otherwise the base value stands.
        /// </summary>
        protected override int? CurrentTenantId => _maintenanceTenantId ?? base.CurrentTenantId;

        /// <summary>
        /// Sets the members of values on the customers that the filter selects, in the database;
        /// a maintenance context touches only its tenant's rows.
        /// </summary>
        public Task<int> UpdateKwcSsnCustomersFilteredForDatabaseMaintenanceAsync(Func<QueryFilter, QueryFilter> filter, object values)
        {
            // The caller's function configures a fresh QueryFilter; for example, f =>
            // f.WithoutTracking().AndThenTransform with a > 1 gives Tracking false and one
            // predicate.
            var options = filter(new QueryFilter());
            // With no predicates the whole set is queried; otherwise each predicate is wrapped in
            // parentheses and joined by AND, so a > 1 and b < 2 give WHERE (a > 1) AND (b < 2).
            IQueryable<KwcSsnCustomer> query = options.Predicates.Count == 0
                ? KwcSsnCustomers
                : KwcSsnCustomers.FromSqlRaw("SELECT * FROM \"KwcSsnCustomers\" WHERE " + string.Join(" AND ", options.Predicates.Select(p => $"({p})")));
            // Ignoring the query filters also drops ABP's tenant filter, so the explicit tenant
            // condition below becomes the only tenant limit.
            if (!options.DataAccessFilter)
            {
                query = query.IgnoreQueryFilters();
            }

            if (!options.Tracking)
            {
                query = query.AsNoTracking();
            }

            // This runs whatever the switches say, so a maintenance context changes only its
            // tenant's rows even without the data filters.
            if (_maintenanceTenantId.HasValue)
            {
                query = query.Where(c => c.TenantId == _maintenanceTenantId.Value);
            }

            // Runs as one UPDATE in the database and returns the number of rows changed; tracked
            // entities are not refreshed, and no SaveChanges is needed.
            return query.ExecuteUpdateAsync(setters =>
            {
                // Each public property of values becomes one setter, taken by name and declared
                // type; an object with Status and Score sets those two columns, so each name must
                // match a mapped property of KwcSsnCustomer.
                foreach (var member in values.GetType().GetProperties())
                {
                    // SetProperty is generic, so reflection closes it over each member's type
                    // before calling it with null as the static target.
                    SetPropertyMethod.MakeGenericMethod(member.PropertyType).Invoke(null, new[] { setters, member.Name, member.GetValue(values) });
                }
            });
        }

        /// <summary>
        /// Looked up once by name among private static methods, so SetProperty has to stay private
        /// and static for this lookup to find it.
        /// </summary>
        private static readonly System.Reflection.MethodInfo SetPropertyMethod =
            typeof(ComplianceDbContext).GetMethod(nameof(SetProperty), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        /// <summary>
        /// Sets the column named name through EF.Property, typed by TProperty so that the value
        /// matches the member's declared type.
        /// </summary>
        private static void SetProperty<TProperty>(UpdateSettersBuilder<KwcSsnCustomer> setters, string name, TProperty value)
        {
            setters.SetProperty(c => EF.Property<TProperty>(c, name), value);
        }
    }

    /// <summary>
    /// How a maintenance update selects its rows: with or without the context's data filters and
    /// change tracking, and SQL conditions added to the selection.
    /// </summary>
    public class QueryFilter
    {
        /// <summary>
        /// Both switches default to on; each With method turns one off, and nothing turns it back
        /// on.
        /// </summary>
        public bool DataAccessFilter { get; private set; } = true;

        public bool Tracking { get; private set; } = true;

        /// <summary>
        /// Raw SQL conditions, placed verbatim inside the WHERE in the order they were added.
        /// </summary>
        public List<string> Predicates { get; } = new();

        public QueryFilter WithoutDataAccessFilter()
        {
            DataAccessFilter = false;
            return this;
        }

        public QueryFilter WithoutTracking()
        {
            Tracking = false;
            return this;
        }

        /// <summary>
        /// Returns this, like the other methods, so calls can be chained.
        /// </summary>
        public QueryFilter AndThenTransform(string sql)
        {
            Predicates.Add(sql);
            return this;
        }
    }
}
