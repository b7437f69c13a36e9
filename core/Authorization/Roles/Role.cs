/*
 * Application role entity built on ABP's role for this User type; the second constructor sets an
 * optional tenant, a name and a display name.
 */
using Abp.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Roles
{
    public class Role : AbpRole<User>
    {
        public Role()
        {
        }

        public Role(int? tenantId, string name, string displayName) : base(tenantId, name, displayName)
        {
        }
    }
}
