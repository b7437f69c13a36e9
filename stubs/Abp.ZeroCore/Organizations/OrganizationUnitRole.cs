// Stand-in for Abp.Zero.Common's role-to-organization-unit link.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Organizations
{
    public class OrganizationUnitRole : CreationAuditedEntity<long>, IMayHaveTenant, ISoftDelete
    {
        public OrganizationUnitRole()
        {
        }

        public OrganizationUnitRole(int? tenantId, int roleId, long organizationUnitId)
        {
            TenantId = tenantId;
            RoleId = roleId;
            OrganizationUnitId = organizationUnitId;
        }

        public virtual int? TenantId { get; set; }

        public virtual int RoleId { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual bool IsDeleted { get; set; }
    }
}
