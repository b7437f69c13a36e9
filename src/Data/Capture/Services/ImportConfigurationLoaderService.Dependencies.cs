/*
 * Supplies the configuration loader with an injected localization manager, and builds a fresh
 * DataPluginDescriptor from it on every read of dataPluginDLC.
 */
using Abp.Dependency;
using Abp.Localization;
using Peltafen.Compliance.Agent;

namespace Peltafen.Compliance.Data.Capture.Services
{
    public partial class ImportConfigurationLoaderService : ITransientDependency
    {
        public ILocalizationManager LocalizationManager { get; set; }

        private DataPluginDescriptor dataPluginDLC => new DataPluginDescriptor(LocalizationManager);
    }
}
