using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class UsersInputDto : PagedResultRequestDto
    {
        public string Filter { get; set; }

        public long? Level { get; set; }

        public long? SuperLevel { get; set; }

        /// <summary>
        /// The display name of an organization unit; empty, "Todas" or "Undefined" for all.
        /// </summary>
        public string OrganizationGroup { get; set; }

        /// <summary>
        /// The document type whose users are listed.
        /// </summary>
        public long? OrganizationUnit { get; set; }
    }
}
