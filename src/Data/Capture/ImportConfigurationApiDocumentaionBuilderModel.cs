/*
 * Plain data holder, internal to this assembly, that groups what describes one import
 * configuration: the host, the configuration objects, the repository with its friendly name and
 * column options, a JSON text and a per-column list. Each ColumnModel can carry option mappings.
 * Each mapping pairs an input value with an output value and a description.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    internal class ImportConfigurationApiDocumentaionBuilderModel
    {
        public string Host { get; set; }
        public ImportConfigurationApi Configuration { get; set; }
        public string Repository { get; set; }
        public IEnumerable<RepositoryColumnOptions> RepositoryColumnsOptions { get; set; }
        public string Json { get; set; }
        public long ModelId { get; set; }
        public string RepositoryFriendlyName { get; set; }
        public ImportApiConfiguration ImportApiConfiguration { get; set; }
        /// <summary>
        /// One entry per column, with its path and description; HasOptions flags columns whose
        /// entry carries option mappings.
        /// </summary>
        public ColumnModel[] Columns { get; set; }

        public class ColumnModel
        {
            public string ColumnName { get; set; }
            public string Path { get; set; }
            public bool HasOptions { get; set; }
            public string Description { get; set; }
            public List<OptionMappingModel> OptionMappings { get; set; }

            public class OptionMappingModel
            {
                public string InputValue { get; set; }
                public string OutputValue { get; set; }
                public string Description { get; set; }
            }
        }
    }
}
