/*
 * Describes how a segment applies to a table, held immutably: the segment id, the table name,
 * whether the match is on the primary key, and a control's name and id.
 */
namespace Peltafen.Compliance.Data.Query
{
    public class SegmentClause
    {
        public SegmentClause(int segmentId, string tableName, bool isPrimaryKeyId, string controlName, string controlId)
        {
            SegmentId = segmentId;
            TableName = tableName;
            IsPrimaryKeyId = isPrimaryKeyId;
            ControlName = controlName;
            ControlId = controlId;
        }

        public int SegmentId { get; }

        public string TableName { get; }

        public bool IsPrimaryKeyId { get; }

        public string ControlName { get; }

        public string ControlId { get; }
    }
}
