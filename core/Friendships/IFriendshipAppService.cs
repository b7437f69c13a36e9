/*
 * Friend operations: a friendship request by ids or by tenancy name and user name, blocking,
 * unblocking and accepting. Both request calls return the new friend as a FriendDto.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Peltafen.Compliance.Friendships.Dto;

namespace Peltafen.Compliance.Friendships
{
    public interface IFriendshipAppService : IApplicationService
    {
        Task<FriendDto> CreateFriendshipRequest(CreateFriendshipRequestInput input);

        Task<FriendDto> CreateFriendshipRequestByUserName(CreateFriendshipRequestByUserNameInput input);

        Task BlockUser(BlockUserInput input);

        Task UnblockUser(UnblockUserInput input);

        Task AcceptFriendshipRequest(AcceptFriendshipRequestInput input);
    }
}
