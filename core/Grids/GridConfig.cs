/*
 * A saved grid configuration, held per tenant and optionally owned by a user. It stores its Config
 * text and flags for sharing with the whole tenant and for editing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Grids
{
    public class GridConfig : Entity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        /// <summary>
        /// Nullable. The User navigation below follows this key.
        /// </summary>
        public long? UserId { get; set; }

        [ForeignKey(nameof(UserId))]
        public User User { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string MenuItem { get; set; }

        public bool ShareWithTenant { get; set; }

        public bool Editable { get; set; }

        public string Config { get; set; }
    }
}
