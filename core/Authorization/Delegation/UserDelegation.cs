/*
 * Stored record linking a source and a target user id within an optional tenant for a StartTime to
 * EndTime window; the base adds creation, modification and soft-deletion audit fields.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Authorization.Delegation
{
    public class UserDelegation : FullAuditedEntity<long>, IMayHaveTenant
    {
        public long SourceUserId { get; set; }

        public long TargetUserId { get; set; }

        public int? TenantId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
