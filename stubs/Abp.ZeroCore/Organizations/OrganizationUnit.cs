// Stand-in for Abp.Zero.Common's organization unit entity: a tree node with a dotted code that
// orders it among its siblings ("00001.00002" is the second child of the first root).
using System.Collections.Generic;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Organizations
{
    public class OrganizationUnit : FullAuditedEntity<long>, IMayHaveTenant
    {
        public OrganizationUnit()
        {
        }

        public OrganizationUnit(int? tenantId, string displayName, long? parentId = null)
        {
            TenantId = tenantId;
            DisplayName = displayName;
            ParentId = parentId;
        }

        public virtual int? TenantId { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual string Code { get; set; }

        public virtual string DisplayName { get; set; }

        public virtual ICollection<OrganizationUnit> Children { get; set; }
    }
}
