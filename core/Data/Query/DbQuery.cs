using System.Collections.Generic;
using System.Threading.Tasks;
using Peltafen.Compliance.Data.Segments;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// The live rows of a tenant's model (an entity of the context) that a job reads; its main column is its key.
    /// </summary>
    public class DataSource
    {
        public string Name { get; set; }

        public int? TenantId { get; set; }

        public string MainColumn { get; set; } = "Id";

        public List<Column> Columns { get; set; } = new List<Column>();
    }

    public class Column
    {
        public string Name { get; set; }

        public string Alias { get; set; }
    }

    /// <summary>
    /// The rows of a data source that meet the predicates (segment filters), with the columns selected; a column
    /// named "#" and the main column selects the key.
    /// </summary>
    public class DbQuery
    {
        public DbQuery(DataSource dataSource)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; }

        public List<Column> Columns { get; } = new List<Column>();

        public List<SegmentFilter> Predicates { get; } = new List<SegmentFilter>();

        public void AddPredicate(IEnumerable<SegmentFilter> filters)
        {
            Predicates.AddRange(filters);
        }
    }

    public class DbQueryRow
    {
        public DbRecord Record { get; set; }
    }

    /// <summary>
    /// A row read by a query: its selected columns by alias, and its id.
    /// </summary>
    public class DbRecord : Dictionary<string, object>
    {
        private readonly string _mainColumn;

        public DbRecord(DbQuery query, IDataModel model)
        {
            _mainColumn = query.DataSource.MainColumn;
            this["Id"] = model.GetValue("Id");
            foreach (var column in query.Columns)
            {
                this[column.Alias ?? column.Name] = model.GetValue(column.Name.StartsWith("#") ? _mainColumn : column.Name);
            }
        }

        public object GetIdValue()
        {
            return this["Id"];
        }

        public object GetPrimaryKeyValue()
        {
            return TryGetValue("#" + _mainColumn, out var value) ? value : this[_mainColumn];
        }
    }

    public interface IDataLookupService
    {
        Column GetIdColumn(DataSource dataSource);

        Task<long> GetCountAsync(DbQuery query);

        Task<List<DbQueryRow>> GetRowsAsync(DbQuery query);

        /// <summary>
        /// The value of a column of the entity (Person, Customer or Supplier) of that id; the data set "Person" of a
        /// customer or supplier is its person.
        /// </summary>
        object GetColumnValue(ComplianceDbContext context, string targetEntity, long entityId, string dataSet, string column);
    }
}
