using System.Collections.Generic;

namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// A set of data the rules and matrices read: its columns, and the columns of its query.
    /// </summary>
    public class DataSet
    {
        public DataSet()
        {
        }

        public DataSet(string name, DataSetColumn[] columns)
        {
            Name = name;
            Columns = columns;
        }

        public string Name { get; set; }

        /// <summary>
        /// The info service that offers the data set.
        /// </summary>
        public string Service { get; set; }

        public SelectColumnFilter Filter { get; set; }

        public DataSetColumn[] Columns { get; set; } = new DataSetColumn[0];

        public SelectClause SelectClause { get; set; } = new SelectClause();

        public IDictionary<string, object> ExtendedProperties { get; set; } = new Dictionary<string, object>();
    }
}
