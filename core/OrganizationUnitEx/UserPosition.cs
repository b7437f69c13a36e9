/*
 * A position users can hold, with a code, display name and sort Order, optionally tied to a level,
 * an organization unit and a role. A null TenantId marks a host-wide position.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.OrganizationUnitEx
{
    public class UserPosition : Entity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual int Order { get; set; }

        public virtual long? LevelId { get; set; }

        public virtual long? OuId { get; set; }

        public virtual int? RoleId { get; set; }
    }
}
