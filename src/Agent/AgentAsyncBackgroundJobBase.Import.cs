/*
 * Gives import jobs the IoC manager and binary object storage, plus a dataPluginDLC that is built
 * anew on every access.
 */
using Abp.Dependency;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Agent
{
    public abstract partial class AgentAsyncBackgroundJobBase<TArgs>
    {
        public IIocManager LocalIocManager { get; set; }

        public IBinaryObjectManager BinaryObjectManager { get; set; }

        protected DataPluginDescriptor dataPluginDLC => new DataPluginDescriptor(LocalizationManager);
    }
}
