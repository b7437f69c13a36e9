/*
 * Arguments for a user import job: the tenant, the id of a stored binary object and the requesting
 * user.
 */
using System;
using Abp;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public class ImportUsersFromExcelJobArgs
    {
        public int? TenantId { get; set; }

        public Guid BinaryObjectId { get; set; }

        public UserIdentifier User { get; set; }
    }
}
