using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Parameterization.Personalized.Supplier;
using Microsoft.AspNetCore.Http;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Runs only on the tenant side; host-side execution is not intended.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class SupplierDataServices : DataServices, ITransientDependency
    {        
        public SupplierDataServices()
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
