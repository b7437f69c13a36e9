/*
 * Holds the settings an API import runs with; ImportConfigurationApi serializes them as JSON.
 * ImportAsync parses the body and finds the row array by path. It resolves the repository's data
 * service and builds one entity per row. Each mapped column is filled through ReadText, the option
 * mappings and Converters. Every row is upserted for the tenant. The work runs synchronously, and
 * the method returns a completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Events.Bus;
using Abp.UI;
using Peltafen.Compliance.Data.Repos;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// Imports the rows of a JSON body into a repository: each mapped column takes the value at its path in the row
    /// (a nested value through FlattenDelimiter), an input value with an option mapping stores its output value, and
    /// each row is stored for the tenant through the repository's data services.
    /// </summary>
    public class ApiImportConfiguration
    {
        public string ContentType { get; set; }

        public ApiImportListType ListType { get; set; }

        /// <summary>
        /// When this is empty, the row array is read from the "Data" property of the root object.
        /// </summary>
        public string ListPath { get; set; }

        /// <summary>
        /// Separates the property names in a path. When it is empty, "." is used.
        /// </summary>
        public string FlattenDelimiter { get; set; }

        public List<ColumnMappingModel> ColumnMappings { get; set; } = new();

        public Task ImportAsync(Repository repository, string json, int? tenantId, IEventBus eventBus)
        {
            using var document = JsonDocument.Parse(json);
            // Find uses GetProperty, which throws KeyNotFoundException when a name on the path is
            // missing. EnumerateArray throws when the element found is not an array.
            var rows = Find(document.RootElement, string.IsNullOrEmpty(ListPath) ? nameof(ImportConfigurationApiArrayData.Data) : ListPath);

            // The factory is released when the method ends. The data service it names is resolved
            // separately and released in the finally block.
            using var repositoryFactory = IocManager.Instance.ResolveAsDisposable<RepositoryFactory>();
            var dataServicesType = repositoryFactory.Object.GetRepositoryServices(repository.RepositoryName).GetRepositoryDataServiceType(repository.RepositoryName);
            var dataServices = (IDataServices)IocManager.Instance.Resolve(dataServicesType);
            try
            {
                foreach (var row in rows.EnumerateArray())
                {
                    // A new entity is created for each row, so no value carries over from the row
                    // before.
                    var data = dataServices.Activate(repository).GetDapperEntityType();
                    foreach (var mapping in ColumnMappings)
                    {
                        // Single throws when no repository column, or more than one, has the
                        // mapped name.
                        var column = repository.Columns.Single(c => c.ColumnName == mapping.ColumnName);
                        var text = ReadText(row, mapping.Path);
                        // The first option whose InputValue equals the text replaces it. For
                        // example, with the pair "Y" to "true", the text "Y" becomes "true". Text
                        // with no matching pair is kept as it is.
                        text = mapping.OptionMappings?.FirstOrDefault(o => o.InputValue == text)?.OutputValue ?? text;

                        // One value that cannot be converted stops the import with a message that
                        // names the value and the column.
                        if (!Converters.Convert(column.Type, text, out var value))
                        {
                            throw new UserFriendlyException($"Invalid value '{text}' for column {column.Name}");
                        }

                        // When the entity has no property named after the column's DatabaseColumn,
                        // the value is dropped without an error.
                        data.GetType().GetProperty(column.DatabaseColumn)?.SetValue(data, value);
                    }

                    // Each row is upserted together with the full JSON body.
                    dataServices.Upsert(tenantId, null, (IDataModel)data, null, json);
                }
            }
            finally
            {
                // Runs even when a row fails, so the resolved service is always released.
                IocManager.Instance.Release(dataServices);
            }

            return Task.CompletedTask;
        }

        private JsonElement Find(JsonElement element, string path)
        {
            foreach (var name in Names(path))
            {
                element = element.GetProperty(name);
            }

            return element;
        }

        private string[] Names(string path)
        {
            // For example, the path "customer.address.city" with the default delimiter gives three
            // names, which are read one level at a time.
            return path.Split(string.IsNullOrEmpty(FlattenDelimiter) ? "." : FlattenDelimiter);
        }

        /// <summary>
        /// Returns null when a name on the path is missing, or when a step reaches a value that is
        /// not an object. A JSON null also gives null, which Converters accepts as an empty value.
        /// </summary>
        private string ReadText(JsonElement row, string path)
        {
            var element = row;
            foreach (var name in Names(path))
            {
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
                {
                    return null;
                }
            }

            // Strings come back without quotes. Numbers, booleans, arrays and objects come back as
            // their raw JSON, so 12.50 gives "12.50" and true gives "true".
            return element.ValueKind switch
            {
                JsonValueKind.Null => null,
                JsonValueKind.String => element.GetString(),
                _ => element.GetRawText()
            };
        }
    }
}
