using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.OrganizationUnitEx
{
    /// <summary>
    /// What the project keeps about an organization unit beside ABP's row: its place in the tree
    /// (the parent unit's id, 0 for a root, and the ancestor path "/3/7/"), its level and its avatar.
    /// </summary>
    public class OrganizationUnitDetails : FullAuditedEntity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual string Parents { get; set; }

        public virtual long? LevelId { get; set; }

        public virtual bool IsInmediateChildren { get; set; }

        public virtual bool IsInmediateParent { get; set; }

        public virtual string AvatarPath { get; set; }

        public virtual string AvatarThumbPath { get; set; }

        public virtual string UnitAddress { get; set; }
    }
}
