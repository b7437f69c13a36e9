/*
 * A friend as shown to the user. The friend fields map by name from Friendship, while
 * UnreadMessageCount and IsOnline have no counterpart there and must be filled separately.
 */
using System;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Friendships.Dto
{
    [AutoMapFrom(typeof(Friendship))]
    public class FriendDto
    {
        public long FriendUserId { get; set; }

        public int? FriendTenantId { get; set; }

        public string FriendUserName { get; set; }

        public string FriendTenancyName { get; set; }

        public Guid? FriendProfilePictureId { get; set; }

        public FriendshipState State { get; set; }

        public int UnreadMessageCount { get; set; }

        public bool IsOnline { get; set; }
    }
}
