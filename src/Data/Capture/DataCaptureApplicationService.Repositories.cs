/*
 * Holds what the data capture service works with: the temp file cache, the import configuration
 * repositories and the option mappings. The protected ones have no setter, so only the constructor
 * can give them values. The repository store, repository factory, contract and query executer are
 * public settable properties that can be injected after construction.
 */
using Abp.Domain.Repositories;
using Abp.Linq;
using Peltafen.Compliance.Data.Repos;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Data.Capture
{
    public partial class DataCaptureApplicationService
    {
        protected ITempFileCacheManager TempFileCacheManager { get; }

        protected IRepository<ImportConfiguration, long> ImportConfigurationRepository { get; }

        protected IRepository<ImportConfigurationApi, long> ImportConfigurationApiRepository { get; }

        protected IRepository<RepositoryColumnOptionsMappings, long> RepositoryColumnOptionsMappings { get; }

        public IRepository<Repository, string> Repositories { get; set; }

        public RepositoryFactory RepositoryFactory { get; set; }

        public Contract Contract { get; set; }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; }
    }
}
