using System;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// The recurring import of a configuration: each run launches an import of the file waiting for a new execution.
    /// </summary>
    public class ImportServiceJobInstance : IRecurringBackgroundWorker, ITransientDependency
    {
        private readonly IIocResolver _iocResolver;

        public ImportServiceJobInstance(IIocResolver iocResolver)
        {
            _iocResolver = iocResolver;
        }

        public long ImportConfigurationId { get; set; }

        public long UserId { get; set; }

        public int TenantId { get; set; }

        public Task DoWorkAsync()
        {
            using (var launcher = _iocResolver.ResolveAsDisposable<ImportServiceJobLauncher>())
            {
                launcher.Object.LaunchImportProcess(TenantId, UserId, ImportConfigurationId, Guid.NewGuid().ToString("N"));
            }

            return Task.CompletedTask;
        }
    }
}
