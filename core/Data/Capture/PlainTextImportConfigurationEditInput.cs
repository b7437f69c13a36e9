/*
 * What the editor of a plain-text import configuration sends and receives. It holds the header and
 * data row counts, the delimiter as text, the file layout, whether the import recurs, the column
 * mappings, and the column options for the mapping screen.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    public class PlainTextImportConfigurationEditInput
    {
        public long Id { get; set; }

        public string RepositoryName { get; set; }

        public bool HasHeader { get; set; }

        public int NumHeaderRows { get; set; }

        public int NumDataRows { get; set; }

        public string Delimiter { get; set; }

        public ConfigurationType FileFormat { get; set; }

        public bool IsRecurrent { get; set; }

        public List<PlainTextColumnMapping> ColumnMappings { get; set; } = new();

        public List<RepositoryColumnOptions> ColumnNameOptions { get; set; } = new();
    }
}
