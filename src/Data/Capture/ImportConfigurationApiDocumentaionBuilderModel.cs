using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// Carries the pieces used to document an import configuration's API: the host, the
    /// configuration, its repository with column options, and a JSON body.
    /// </summary>
    internal class ImportConfigurationApiDocumentaionBuilderModel
    {
        public string Host { get; set; }
        public ImportConfigurationApi Configuration { get; set; }
        public Repository Repository { get; set; }
        public IEnumerable<RepositoryColumnOptions> RepositoryColumnsOptions { get; set; }
        public string Json { get; set; }
    }
}
