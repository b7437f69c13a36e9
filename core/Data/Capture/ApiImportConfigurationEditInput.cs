/*
 * What the edit screen of an API import configuration sends back: the API settings, the column
 * mappings, and the column options with the option mappings.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    public class ApiImportConfigurationEditInput
    {
        public long Id { get; set; }

        public string RepositoryName { get; set; }

        public ImportApiConfiguration ImportApiConfiguration { get; set; }

        public List<ColumnMapping> ColumnMappings { get; set; } = new();

        public List<RepositoryColumnOptions> ColumnNameOptions { get; set; } = new();
    }
}
