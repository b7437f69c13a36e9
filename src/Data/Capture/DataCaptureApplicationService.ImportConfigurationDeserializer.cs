/*
 * Turns stored configuration JSON into models with System.Text.Json: one class returns the
 * plain-text model through its base type, the other returns the API model, and each keeps the
 * repository it was given.
 */
using System.Text.Json;
using Abp.Dependency;

namespace Peltafen.Compliance.Data.Capture
{
    public interface IImportConfigurationDeserializer
    {
        ImportConfigurationBaseModel Deserialize(string json);
    }
    public class ImportConfigurationDeserializer : IImportConfigurationDeserializer, ITransientDependency
    {
        public Repository Repository { get; set; }

        public ImportConfigurationDeserializer(Repository repository)
        {
            Repository = repository;
        }

        public ImportConfigurationBaseModel Deserialize(string json)
        {
            // Reading as the concrete ImportConfigurationModel fills its own properties, and the
            // cast to the base type keeps them; JSON null gives null.
            ImportConfigurationBaseModel model = (ImportConfigurationBaseModel)JsonSerializer.Deserialize(json, typeof(ImportConfigurationModel));
            return model;
        }

    }

    public class ImportConfigurationApiDeserializer
    {
        public Repository Repository { get; set; }

        public ImportConfigurationApiDeserializer(Repository repository)
        {
            Repository = repository;
        }

        public ImportConfigurationApiModel Deserialize(string json)
        {
            var model = JsonSerializer.Deserialize<ImportConfigurationApiModel>(json);
            return model;
        }
    }
}
