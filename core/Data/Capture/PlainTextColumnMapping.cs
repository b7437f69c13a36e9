namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// Where a column's value stands in a line: the field number (OrdinalIndex) of a separated line, or StartIndex and
    /// Length in a fixed-length line; DefaultValue stands in for an empty value.
    /// </summary>
    public class PlainTextColumnMapping
    {
        public string ColumnName { get; set; }

        public int Index { get; set; }

        public bool HasOptions { get; set; }

        public OptionInputPair[] OptionMappings { get; set; } = new OptionInputPair[0];

        public string RepositoryColumnId { get; set; }

        public int? OrdinalIndex { get; set; }

        public int? StartIndex { get; set; }

        public int? Length { get; set; }

        public string DefaultValue { get; set; }
    }
}
