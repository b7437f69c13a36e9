/*
 * Carries one parsed import row, plus the reason it was rejected, between the Excel reader, the
 * import job and the invalid-user exporter.
 */
using System.ComponentModel.DataAnnotations;

namespace Peltafen.Compliance.Authorization.Users.Importing.Dto
{
    public class ImportUserDto
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        public string Password { get; set; }

        public string[] AssignedRoleNames { get; set; }

        public string Exception { get; set; }

        /// <summary>
        /// A row is importable only while Exception is null or empty. Setting any message marks the
        /// row as invalid.
        /// </summary>
        public bool CanBeImported()
        {
            return string.IsNullOrEmpty(Exception);
        }
    }
}
