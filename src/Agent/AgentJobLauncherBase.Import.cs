using System.IO;
using System.Threading;
using Abp.Dependency;
using Abp.Domain.Uow;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Agent
{
    public abstract partial class AgentJobLauncherBase
    {
        /// <summary>
        /// Taken while a launcher stages a file, so that two launches do not stage the same name at once.
        /// </summary>
        protected static readonly SemaphoreSlim @lock = new SemaphoreSlim(1, 1);

        protected AgentJobLauncherBase(IBinaryObjectManager binaryObjectManager)
        {
            BinaryObjectManager = binaryObjectManager;
        }

        public IBinaryObjectManager BinaryObjectManager { get; set; }

        public IIocManager LocalIocManager { get; set; }

        protected IActiveUnitOfWork CurrentUnitOfWork => UnitOfWorkManager.Current;

        protected DataPluginDescriptor dataPluginDLC => new DataPluginDescriptor(LocalizationManager);

        /// <summary>
        /// The tenant of the current unit of work.
        /// </summary>
        protected string tenancyName => GetTenant(CurrentUnitOfWork.GetTenantId().Value).TenancyName;

        /// <summary>
        /// The folder of the current unit of work's tenant that its import files are staged in.
        /// </summary>
        protected string agentDirectory
        {
            get
            {
                GetImportServiceDirectories(CurrentUnitOfWork.GetTenantId().Value, out var sourceDirectory, out _);
                return sourceDirectory;
            }
        }

        /// <summary>
        /// Where files wait, named "{jobId}_{repository}.txt", until their launch moves them into the agent directory.
        /// </summary>
        protected string dataPluginTempDirectory => Path.Combine(agentDirectory, "Temp");
    }
}
