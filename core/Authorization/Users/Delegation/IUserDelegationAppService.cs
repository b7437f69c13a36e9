/*
 * Application-service contract for listing delegations page by page, creating one from
 * CreateUserDelegationDto, removing one by its id and fetching the active ones as a plain list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Authorization.Users.Delegation.Dto;

namespace Peltafen.Compliance.Authorization.Users.Delegation
{
    public interface IUserDelegationAppService : IApplicationService
    {
        Task<PagedResultDto<UserDelegationDto>> GetDelegatedUsers(GetUserDelegationsInput input);

        Task DelegateNewUser(CreateUserDelegationDto input);

        Task RemoveDelegation(EntityDto<long> input);

        Task<List<UserDelegationDto>> GetActiveUserDelegations();
    }
}
