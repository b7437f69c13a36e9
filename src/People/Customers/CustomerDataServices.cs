using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// Runs on the tenant side only.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class CustomerDataServices : DataServices, ITransientDependency
    {
        public CustomerDataServices()
        {
        }

        /// <summary>
        /// Upsert takes no action with the row.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
        }
    }
}
