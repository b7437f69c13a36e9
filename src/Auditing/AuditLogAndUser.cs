/*
 * Holds an audit log entry together with a user record in one object.
 */
using Abp.Auditing;
using Peltafen.Compliance.Authorization.Users;

namespace Peltafen.Compliance.Auditing
{
    public class AuditLogAndUser
    {
        public AuditLog AuditLog { get; set; }
        public User User { get; set; }
    }
}
