using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// A plain-text configuration as stored (JSON in ImportConfiguration.Configuration).
    /// </summary>
    public class ImportConfigurationBaseModel
    {
        public string Repository { get; set; }

        public bool IgnoreHeader { get; set; }

        public ImportType ImportType { get; set; }

        public ImportOptions ImportOptions { get; set; }

        public List<PlainTextColumnModel> Columns { get; set; }
    }
}
