/*
 * Pairs an entity change with its user from a left join; User may be null.
 */
using Abp.EntityHistory;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Auditing
{
    public class EntityChangeAndUser
    {
        public EntityChange EntityChange { get; set; }
        public User User { get; set; }
    }
}
