/*
 * Wraps the current user's chat friends as a list of FriendDto.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Friendships.Dto;

namespace Peltafen.Compliance.Chat.Dto
{
    public class GetUserChatFriendsWithSettingsOutput
    {
        public List<FriendDto> Friends { get; set; }
    }
}
