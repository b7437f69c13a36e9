using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// A plain-text import as it runs: how lines and fields are cut and which repository column each field fills.
    /// </summary>
    public class PlainTextImportConfiguration
    {
        public ConfigurationType ConfigurationType { get; set; }

        public int DetailsLineLength { get; set; }

        public string DetailsLineLineSeparatorString { get; set; }

        public char Delimiter { get; set; }

        public List<PlainTextColumnMapping> ColumnMappings { get; set; } = new();

        public List<PlainTextOptionMapping> OptionMappings { get; set; } = new();
    }
}
