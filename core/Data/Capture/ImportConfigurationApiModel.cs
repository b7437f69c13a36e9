using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// An API configuration read back from the JSON of its entity.
    /// </summary>
    public class ImportConfigurationApiModel
    {
        public long Id { get; set; }

        [JsonPropertyName(nameof(ImportConfigurationApi.RepositoryName))]
        public string Repository { get; set; }

        public string ContentType { get; set; }

        public string ListPath { get; set; }

        public string FlattenDelimiter { get; set; }

        public string PagingPath { get; set; }

        public List<ColumnMappingModel> ColumnMappings { get; set; }
    }
}
