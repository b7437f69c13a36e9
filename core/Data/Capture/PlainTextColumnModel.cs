/*
 * Where a column's value sits in a line: Index for a delimited field, or StartIndex and Length for
 * a fixed-length one. ToPlainTextConfiguration counts a null position as 0.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    public class PlainTextColumnModel
    {
        public string ColumnName { get; set; }

        public int Index { get; set; }

        public int? StartIndex { get; set; }

        public int? Length { get; set; }

        public string DefaultValue { get; set; }

        public bool HasOptions { get; set; }

        public List<OptionMappingModel> OptionMappings { get; set; } = new();
    }
}
