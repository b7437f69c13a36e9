namespace Peltafen.Compliance.Data.InfoServices
{
    /// <summary>
    /// The value a column is bound to.
    /// </summary>
    public class TextColumnFilter
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// The rows of a data set whose column takes the value.
    /// </summary>
    public class SelectColumnFilter : TextColumnFilter
    {
        public SelectColumnFilter()
        {
        }

        public SelectColumnFilter(string column, string value)
        {
            Column = column;
            Value = value;
        }

        public string Column { get; set; }
    }

    public class PeerInfo
    {
        public string DataSet { get; set; }

        public string Service { get; set; }

        public string Key { get; set; }
    }

    public enum QueryType
    {
        All
    }

    /// <summary>
    /// What a tenant's data sets or segments are looked up for: a kind of information (Person, Company, ...) or all.
    /// </summary>
    public class SearchCriteria
    {
        public SearchCriteria(string infoKind, int? tenantId)
        {
            InfoKind = infoKind;
            TenantId = tenantId;
        }

        public SearchCriteria(QueryType queryType, int? tenantId)
        {
            QueryType = queryType;
            TenantId = tenantId;
        }

        public string InfoKind { get; }

        public QueryType? QueryType { get; }

        public int? TenantId { get; }
    }

    public class ShowDataSetInput
    {
        public ShowDataSetInput(string infoKind, string dataSetName, int? tenantId)
        {
            InfoKind = infoKind;
            DataSetName = dataSetName;
            TenantId = tenantId;
        }

        public string InfoKind { get; }

        public string DataSetName { get; }

        public int? TenantId { get; }
    }
}
