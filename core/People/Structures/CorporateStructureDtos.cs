/*
 * DTOs for corporate structure members and their documents, mapped by AutoMapper to the
 * CorporateStructure and CorporateStructureDocument entities. CorporateStructureDto is output
 * only, mapped from the entity. CorporateStructureEditInput maps both ways and carries the same
 * fields except Id and RazonSocial. Each member has paired Level1/Level2 fields for type, capacity
 * and PEP data, plus three document lists. CorporateStructureEditDto bundles one edit input with
 * the lookup lists the form offers.
 */
using System.Collections.Generic;
using Abp.AutoMapper;
using Peltafen.Compliance.Commons;

namespace Peltafen.Compliance.People.Structures
{
    /// <summary>
    /// Maps both ways, so the entity and this DTO must keep matching property names for values to
    /// carry over.
    /// </summary>
    [AutoMap(typeof(CorporateStructureDocument))]
    public class CorporateStructureDocumentDto
    {
        /// <summary>
        /// Nullable, so a document can carry an identification and a name with no linked individual
        /// id.
        /// </summary>
        public long? IndividualId { get; set; }

        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }
    }

    /// <summary>
    /// AutoMapFrom only: the mapping runs from the entity to this DTO and never back.
    /// </summary>
    [AutoMapFrom(typeof(CorporateStructure))]
    public class CorporateStructureDto
    {
        public long Id { get; set; }

        public long PersonId { get; set; }

        public long? FormularioId { get; set; }

        public long? EmpresaPersonaId { get; set; }

        public string RazonSocial { get; set; }

        /// <summary>
        /// Each Level1/Level2 pair holds the same kind of value for two levels; the types are
        /// nullable, so either level may be left unset.
        /// </summary>
        public TypeLevels? TypeLevel1 { get; set; }

        public TypeLevels? TypeLevel2 { get; set; }

        public long? PersonIndividualId { get; set; }

        public string IdentificationType { get; set; }

        public string Name { get; set; }

        public string CapacityOrJurisdictionLevel1 { get; set; }

        public string CapacityOrJurisdictionLevel2 { get; set; }

        public decimal? ParticipationPercentage { get; set; }

        public bool IsPEPLevel1 { get; set; }

        public bool IsPEPLevel2 { get; set; }

        public string PEPCategoryLevel1 { get; set; }

        public string PEPCategoryLevel2 { get; set; }

        public string PEPDescriptionLevel1 { get; set; }

        public string PEPDescriptionLevel2 { get; set; }

        /// <summary>
        /// These lists start empty, so a new instance can be filled without a null check; mapping
        /// or deserialization can still replace them.
        /// </summary>
        public List<CorporateStructureDocumentDto> DocumentsLevel1 { get; set; } = new List<CorporateStructureDocumentDto>();

        public List<CorporateStructureDocumentDto> DocumentsLevel2 { get; set; } = new List<CorporateStructureDocumentDto>();

        public List<CorporateStructureDocumentDto> DocumentsLevel3 { get; set; } = new List<CorporateStructureDocumentDto>();
    }

    /// <summary>
    /// A member of a corporate structure as its form enters it; the form (FormularioId) identifies it.
    /// </summary>
    [AutoMap(typeof(CorporateStructure))]
    public class CorporateStructureEditInput
    {
        /// <summary>
        /// No Id member exists, so mapping this input onto an entity leaves the entity's key as it
        /// was.
        /// </summary>
        public long PersonId { get; set; }

        public long? FormularioId { get; set; }

        public long? EmpresaPersonaId { get; set; }

        public TypeLevels? TypeLevel1 { get; set; }

        public TypeLevels? TypeLevel2 { get; set; }

        public long? PersonIndividualId { get; set; }

        public string IdentificationType { get; set; }

        public string Name { get; set; }

        public string CapacityOrJurisdictionLevel1 { get; set; }

        public string CapacityOrJurisdictionLevel2 { get; set; }

        public decimal? ParticipationPercentage { get; set; }

        public bool IsPEPLevel1 { get; set; }

        public bool IsPEPLevel2 { get; set; }

        public string PEPCategoryLevel1 { get; set; }

        public string PEPCategoryLevel2 { get; set; }

        public string PEPDescriptionLevel1 { get; set; }

        public string PEPDescriptionLevel2 { get; set; }

        public List<CorporateStructureDocumentDto> DocumentsLevel1 { get; set; } = new List<CorporateStructureDocumentDto>();

        public List<CorporateStructureDocumentDto> DocumentsLevel2 { get; set; } = new List<CorporateStructureDocumentDto>();

        public List<CorporateStructureDocumentDto> DocumentsLevel3 { get; set; } = new List<CorporateStructureDocumentDto>();
    }

    /// <summary>
    /// The lists a corporate structure form offers, with the identification type and gender of a third party of
    /// another kind, and the structure to edit.
    /// </summary>
    public class CorporateStructureEditDto
    {
        public long OtherThirdPartyDescriptiveGenderId { get; set; }

        public long OtherThirdPartyIdentificationTypeId { get; set; }

        public List<IdentificationType> IdentificationTypes { get; set; }

        public List<Empresa> Companies { get; set; }

        public List<Descriptive> Genders { get; set; }

        public List<Descriptive> MaritalStatuses { get; set; }

        public List<Descriptive> Countries { get; set; }

        public List<Descriptive> Departments { get; set; }

        public List<Descriptive> Provinces { get; set; }

        public List<Descriptive> Districts { get; set; }

        /// <summary>
        /// The member being edited, in the same shape that CreateOrUpdateCorporateStructure takes.
        /// </summary>
        public CorporateStructureEditInput CorporateStructureEditInput { get; set; }
    }
}
