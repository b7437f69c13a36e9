using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// Which value of a pushed row (Path) fills a column, and the input values mapped to stored ones.
    /// </summary>
    public class ColumnMappingModel
    {
        public string ColumnName { get; set; }

        public string Path { get; set; }

        public int Index { get; set; }

        public bool HasOptions { get; set; }

        public List<OptionMappingModel> OptionMappings { get; set; } = new();
    }
}
