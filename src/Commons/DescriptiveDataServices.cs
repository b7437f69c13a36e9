using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Commons
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class DescriptiveDataServices : DataServices, ITransientDependency
    {
        /// <summary>
        /// Tenant-side data service for the descriptive repositories.
        /// </summary>
        public DescriptiveDataServices()
        {
        }

        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
        }
    }
}
