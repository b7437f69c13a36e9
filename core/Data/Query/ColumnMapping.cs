namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// How a repository column is read in a query: an expression over a segment's table.
    /// </summary>
    public class ColumnMapping
    {
        public RepositoryColumn Column { get; set; }

        public string Expression { get; set; }

        public string ColumnId { get; set; }

        public string StaticValue { get; set; }

        public SegmentClause ExpressionSegmentClause { get; set; }
    }
}
