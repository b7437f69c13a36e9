// Stand-in for Abp.ZeroCore's role entity.
using Abp.Authorization.Users;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Authorization.Roles
{
    public abstract class AbpRole<TUser> : FullAuditedEntity<int>, IMayHaveTenant where TUser : AbpUserBase
    {
        protected AbpRole()
        {
        }

        protected AbpRole(int? tenantId, string name, string displayName)
        {
            TenantId = tenantId;
            Name = name;
            DisplayName = displayName;
            SetNormalizedName();
        }

        public virtual int? TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string NormalizedName { get; set; }

        public virtual string DisplayName { get; set; }

        public virtual bool IsStatic { get; set; }

        public virtual bool IsDefault { get; set; }

        public virtual void SetNormalizedName()
        {
            // A null name gives a null normalized name here, where Abp.ZeroCore's role throws.
            NormalizedName = Name?.ToUpperInvariant();
        }
    }
}
