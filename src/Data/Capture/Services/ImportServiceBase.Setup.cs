using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.Data.Capture.Services
{
    public partial class ImportServiceBase
    {
        protected readonly DataQualitiesService dataQualitiesService = new DataQualitiesService();

        public IIocManager LocalIocManager { get; set; }

        protected IIocManager IocManager => LocalIocManager;

        /// <summary>
        /// The folder the imported file was staged in.
        /// </summary>
        protected string agentDirectory { get; private set; }

        /// <summary>
        /// Sets what one import runs with, before its file is imported.
        /// </summary>
        public void Initialize(PlainTextImportConfiguration configuration, Repository repository, IEnumerable<RepositoryColumnOptions> repositoryColumnsOptions,
            int? tenantId, long? userId, string executionId, string directory)
        {
            Configuration = configuration;
            Repository = repository;
            RepositoryColumnsOptions = repositoryColumnsOptions;
            TenantId = tenantId;
            UserId = userId;
            ExecutionId = executionId;
            agentDirectory = directory;
        }

        /// <summary>
        /// One row at a time: storing a row reads the tenant's connection string through the unit of work the rows
        /// share, whose DbContext takes one operation at a time.
        /// </summary>
        protected ParallelOptions GetParallelOptions(CancellationToken cancellationToken)
        {
            return new ParallelOptions
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = 1
            };
        }
    }
}
