// Stand-in for Abp.ZeroCore's user-to-role link.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Authorization.Users
{
    public class UserRole : CreationAuditedEntity<long>, IMayHaveTenant
    {
        public UserRole()
        {
        }

        public UserRole(int? tenantId, long userId, int roleId)
        {
            TenantId = tenantId;
            UserId = userId;
            RoleId = roleId;
        }

        public virtual int? TenantId { get; set; }

        public virtual long UserId { get; set; }

        public virtual int RoleId { get; set; }
    }
}
