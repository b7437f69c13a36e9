// Stand-in for Abp.ZeroCore's permission grants, stored per role and per user.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Authorization
{
    public abstract class PermissionSetting : CreationAuditedEntity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual bool IsGranted { get; set; } = true;
    }

    public class RolePermissionSetting : PermissionSetting
    {
        public virtual int RoleId { get; set; }
    }

    public class UserPermissionSetting : PermissionSetting
    {
        public virtual long UserId { get; set; }
    }
}
