using Abp.Dependency;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Capture-only target for person activity rows.
    /// </summary>
    public class PersonActividadCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public PersonActividadCaptureOnlyDataServices()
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
