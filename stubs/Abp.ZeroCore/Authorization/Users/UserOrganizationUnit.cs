// Stand-in for Abp.Zero.Common's user-to-organization-unit link, with the leader flag this
// project reads.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Authorization.Users
{
    public class UserOrganizationUnit : CreationAuditedEntity<long>, IMayHaveTenant, ISoftDelete
    {
        public UserOrganizationUnit()
        {
        }

        public UserOrganizationUnit(int? tenantId, long userId, long organizationUnitId)
        {
            TenantId = tenantId;
            UserId = userId;
            OrganizationUnitId = organizationUnitId;
        }

        public virtual int? TenantId { get; set; }

        public virtual long UserId { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual bool IsLeader { get; set; }

        public virtual bool IsDeleted { get; set; }
    }
}
