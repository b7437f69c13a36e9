/*
 * Input for delegating to a target user over a start-to-end time window.
 */
using System;
using Abp;

namespace Peltafen.Compliance.Authorization.Users.Delegation.Dto
{
    public class CreateUserDelegationDto
    {
        public long TargetUserId { get; set; }

        public int? TenantId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Pairs TenantId with TargetUserId; a null TenantId yields a host-side identifier.
        /// </summary>
        public UserIdentifier ToUserIdentifier()
        {
            return new UserIdentifier(TenantId, TargetUserId);
        }
    }
}
