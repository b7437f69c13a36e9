using Abp.Authorization;
using Abp.Dependency;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Parameterization.Personalized.Person;
using Microsoft.AspNetCore.Http;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Commons.Cache;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Runs only on the tenant side; the host side does not use this service.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class PersonDataServices : DataServices, ITransientDependency
    {
        public PersonDataServices()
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
