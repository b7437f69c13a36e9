using Abp.Dependency;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Capture-only target for address rows.
    /// </summary>
    public class DomicilioCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public DomicilioCaptureOnlyDataServices()
        {
        }

        /// <summary>
        /// Upsert takes no action with the row it receives.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
        }
    }
}
