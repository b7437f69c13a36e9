/*
 * One side of a friendship: a row owned by one user that names one friend. It keeps copies of the
 * friend's names and picture id and the state of the link. The row's own tenant is the owner's
 * tenant, while the friend's tenant is kept in a separate field.
 */
using System;
using Abp;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Timing;

namespace Peltafen.Compliance.Friendships
{
    public class Friendship : Entity<long>, IHasCreationTime, IMayHaveTenant
    {
        public Friendship()
        {
            // Taken from Clock, so the creation time follows the application's configured clock.
            CreationTime = Clock.Now;
        }

        public Friendship(UserIdentifier user, UserIdentifier friend, string friendTenancyName, string friendUserName, Guid? friendProfilePictureId, FriendshipState state)
            : this()
        {
            UserId = user.UserId;
            TenantId = user.TenantId;
            FriendUserId = friend.UserId;
            FriendTenantId = friend.TenantId;
            FriendTenancyName = friendTenancyName;
            FriendUserName = friendUserName;
            FriendProfilePictureId = friendProfilePictureId;
            State = state;
        }

        public long UserId { get; set; }

        public int? TenantId { get; set; }

        public long FriendUserId { get; set; }

        public int? FriendTenantId { get; set; }

        /// <summary>
        /// A copy taken when the row is built; nothing in this class refreshes it.
        /// </summary>
        public string FriendUserName { get; set; }

        public string FriendTenancyName { get; set; }

        public Guid? FriendProfilePictureId { get; set; }

        public FriendshipState State { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
