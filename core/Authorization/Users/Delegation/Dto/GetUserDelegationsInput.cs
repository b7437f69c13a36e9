/*
 * Paging input for listing delegations, with a nullable state to narrow the list.
 */
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Authorization.Delegation;

namespace Peltafen.Compliance.Authorization.Users.Delegation.Dto
{
    public class GetUserDelegationsInput : PagedResultRequestDto
    {
        public UserDelegationState? State { get; set; }
    }
}
