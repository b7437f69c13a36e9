/*
 * One listed delegation: its id, a username and the delegation's time window.
 */
using System;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Authorization.Users.Delegation.Dto
{
    public class UserDelegationDto : EntityDto<long>
    {
        public string Username { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
