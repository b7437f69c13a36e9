using System;
using Abp.MultiTenancy;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.MultiTenancy
{
    public class Tenant : AbpTenant<User>
    {
        public const string DefaultTenantName = "Default";

        public Tenant()
        {
        }

        public Tenant(string tenancyName, string name) : base(tenancyName, name)
        {
        }

        public virtual DateTime? LastDataModified { get; set; }
    }
}
