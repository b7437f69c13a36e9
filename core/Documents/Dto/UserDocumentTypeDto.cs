/*
 * Transfer object describing a user in document type selection: names, email and an optional
 * organization unit Id and name.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class UserDocumentTypeDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }

        public long? OrganizationUnitId { get; set; }

        public string OrganizationUnitName { get; set; }
    }
}
