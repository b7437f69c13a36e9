using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    public class DomicilioDto
    {
    }

    public class FindPersonInput
    {
        public long? IdentificationTypeId { get; set; }

        public string IdentificationTypeIdentificationNumber { get; set; }

        public int? TenantId { get; set; }

        public int? Nop { get; set; }

        public DynFormData DynamicFormData { get; set; }

        public string PersonType { get; set; }
    }

    public class CorporateSructureEditorFindPersonResult
    {
        public bool Found { get; set; }

        public int? TenantId { get; set; }

        public string TenantName { get; set; }

        public bool IsTargetTenant { get; set; }

        public long? IdentificationTypeId { get; set; }

        public string IdentificationTypeIdentificationNumber { get; set; }

        public int? Nop { get; set; }

        public long PersonId { get; set; }

        public bool TargetHasPermissions { get; set; }

        public bool IsOldClient { get; set; }
    }

    public class CorporateStructureMembershipDto
    {
        public long RelatedPersonId { get; set; }
    }
}
