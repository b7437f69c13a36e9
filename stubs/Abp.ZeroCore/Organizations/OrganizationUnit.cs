// Stand-in for Abp.Zero.Common's organization unit entity: a tree node with a dotted code that
// orders it among its siblings ("00001.00002" is the second child of the first root). It carries
// [RemoteService], the mark by which the audit log browser lists entity history types.
using System.Collections.Generic;
using Abp.Application.Services;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Organizations
{
    [RemoteService]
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
