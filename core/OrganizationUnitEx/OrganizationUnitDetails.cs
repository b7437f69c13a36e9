/*
 * Entity holding a tenant's extra data about one organization unit. It is linked to the unit by
 * OrganizationUnitId rather than by sharing its key. Because it is fully audited, deleting it sets
 * IsDeleted instead of removing the row.
 */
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
        /// <summary>
        /// Null when the row belongs to the host rather than a tenant; ABP filters tenant queries
        /// on this value.
        /// </summary>
        public virtual int? TenantId { get; set; }

        /// <summary>
        /// Links to the organization unit this row describes. The row's own Id is a different key.
        /// </summary>
        public virtual long OrganizationUnitId { get; set; }

        public virtual long? ParentId { get; set; }

        /// <summary>
        /// Ancestor path stored as text. When a unit moves, this value and ParentId both need
        /// rewriting for the unit and for every descendant, because each descendant's path includes
        /// the moved unit's ancestors.
        /// </summary>
        public virtual string Parents { get; set; }

        public virtual long? LevelId { get; set; }

        public virtual bool IsInmediateChildren { get; set; }

        public virtual bool IsInmediateParent { get; set; }

        public virtual string AvatarPath { get; set; }

        public virtual string AvatarThumbPath { get; set; }

        public virtual string UnitAddress { get; set; }

        public virtual string Name { get; set; }

        public virtual string CommercialName { get; set; }

        public virtual string OuType { get; set; }

        /// <summary>
        /// A string property separate from the entity key Id; the two must not be confused.
        /// </summary>
        public virtual string ID { get; set; }

        public virtual string IdentificationType { get; set; }

        public virtual string IdAdditional { get; set; }

        public virtual string RFC { get; set; }

        public virtual string COFEPRIS { get; set; }

        public virtual string CEO { get; set; }

        public virtual string Address { get; set; }

        public virtual string Location { get; set; }

        public virtual string PhoneNumber { get; set; }

        public virtual string MobilePhone { get; set; }

        public virtual string FaxNumber { get; set; }

        public virtual string Social { get; set; }

        public virtual string Color { get; set; }

        public virtual string ImageURL { get; set; }

        public virtual string File { get; set; }

        public virtual string Fine { get; set; }

        public virtual string MailSubject { get; set; }

        public virtual string MailBody { get; set; }

        public virtual bool IsDefaultOu { get; set; }

        public virtual bool IsDone { get; set; }

        public virtual int GPredefinedConfigType { get; set; }

        public virtual int GPredefinedConfigTypeFrom { get; set; }

        public virtual bool AplicaParaNPMigrado { get; set; }
    }
}
