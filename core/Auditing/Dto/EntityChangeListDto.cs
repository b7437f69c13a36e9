/*
 * List row for one entity change: the entity type and id, the kind and time of the change, the
 * acting user, the tenant and any impersonator.
 */
using System;
using Abp.Events.Bus.Entities;

namespace Peltafen.Compliance.Auditing.Dto
{
    public class EntityChangeListDto
    {
        public long Id { get; set; }

        public long EntityChangeId { get; set; }

        public EntityChangeType ChangeType { get; set; }

        public DateTime ChangeTime { get; set; }

        /// <summary>
        /// A string, so keys of any type fit.
        /// </summary>
        public string EntityId { get; set; }

        public string EntityTypeFullName { get; set; }

        public long? UserId { get; set; }

        public string UserName { get; set; }

        public int? TenantId { get; set; }

        public long? ImpersonatorUserId { get; set; }

        public string ImpersonatorUserName { get; set; }

        public int? ImpersonatorTenantId { get; set; }
    }
}
