/*
 * Serves data lookups. Counts and rows of a query come from DataServices, with the query's
 * predicates turned into filter tuples. A column value is read from a customer, supplier or
 * person, and can switch to the linked person. Every data source uses "Id" as its id column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// Reads the rows of a query through the data services (the tenant's live rows of the model that meet the
    /// segment filters), and an entity's column.
    /// </summary>
    public class DataLookupService : IDataLookupService, ITransientDependency
    {
        public Column GetIdColumn(DataSource dataSource)
        {
            // The data source is not consulted, so every source gets the same "Id" column.
            return new Column { Name = "Id", Alias = "Id" };
        }

        public Task<long> GetCountAsync(DbQuery query)
        {
            // The work runs synchronously inside the using, so Task.FromResult wraps a finished
            // result before DataServices is released.
            using (var dataServices = IocManager.Instance.ResolveAsDisposable<DataServices>())
            {
                // Passing false means the tenant predicate is always applied. The int count is
                // widened to long.
                return Task.FromResult((long)dataServices.Object.CountModels(query.DataSource.TenantId, query.DataSource.Name, false, GetFilters(query)));
            }
        }

        public Task<List<DbQueryRow>> GetRowsAsync(DbQuery query)
        {
            using (var dataServices = IocManager.Instance.ResolveAsDisposable<DataServices>())
            {
                // ToList builds every row before DataServices is released.
                return Task.FromResult(dataServices.Object.GetModels(query.DataSource.TenantId, query.DataSource.Name, false, GetFilters(query))
                    .Select(model => new DbQueryRow { Record = new DbRecord(query, model) })
                    .ToList());
            }
        }

        public object GetColumnValue(ComplianceDbContext context, string targetEntity, long entityId, string dataSet, string column)
        {
            // Any target other than Customer or Supplier is looked up as a person. Find returns
            // null when no row has the id.
            IDataModel entity = targetEntity switch
            {
                MatrixTargetEntity.Customer => context.Customers.Find(entityId),
                MatrixTargetEntity.Supplier => context.Suppliers.Find(entityId),
                _ => context.Persons.Find(entityId)
            };

            // Only a customer or a supplier carries a PersonId. A person, or a missing entity,
            // gives null.
            var personId = entity switch
            {
                Customer customer => customer.PersonId,
                Supplier supplier => supplier.PersonId,
                _ => null
            };
            // For example, target Customer 7 with PersonId 42 and dataSet Person reads the column
            // from person 42 rather than from the customer.
            if (dataSet == MatrixTargetEntity.Person && personId != null)
            {
                entity = context.Persons.Find(personId.Value);
            }

            // A missing entity gives null instead of throwing.
            return entity?.GetValue(column);
        }

        private static List<(string, string, object, string)> GetFilters(DbQuery query)
        {
            // The tuple order (property, operator, value, control id) is the order DataServices
            // reads its filters in.
            return query.Predicates.Select(f => (f.Property, f.Operator, f.Value, f.DynFormControlId)).ToList();
        }
    }
}
