/*
 * Links a user, an organization unit and a position, one row per assignment. It is a plain Entity,
 * so it keeps no audit trail and deleting it removes the row.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.OrganizationUnitEx
{
    /// <summary>
    /// The position a user holds in an organization unit.
    /// </summary>
    public class OrganizationUnitUserPosition : Entity<long>, IMayHaveTenant
    {
        /// <summary>
        /// Kept protected so the ORM can materialize rows; application code must use the
        /// four-argument constructor.
        /// </summary>
        protected OrganizationUnitUserPosition()
        {
        }

        public OrganizationUnitUserPosition(int? tenantId, long userId, long ouId, long positionId)
        {
            TenantId = tenantId;
            UserId = userId;
            OrganizationUnitId = ouId;
            PositionId = positionId;
        }

        public virtual int? TenantId { get; set; }

        public virtual long UserId { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual long PositionId { get; set; }
    }
}
