using System.Collections.Generic;
using Abp.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People.Structures
{
    /// <summary>
    /// A member of the corporate structure of a legal person (PersonId), entered through a form (FormularioId): what the
    /// member is at the first and second level, its documents at each level, its capacity, its share and whether it is
    /// a politically exposed person.
    /// </summary>
    [EntityTypeConfiguration(typeof(CorporateStructureConfiguration))]
    public class CorporateStructure : DataModelEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PersonId { get; set; }

        public virtual long? FormularioId { get; set; }

        public virtual long? EmpresaPersonaId { get; set; }

        public virtual TypeLevels? TypeLevel1 { get; set; }

        public virtual TypeLevels? TypeLevel2 { get; set; }

        public virtual long? PersonIndividualId { get; set; }

        public virtual string IdentificationType { get; set; }

        public virtual string Name { get; set; }

        public virtual string CapacityOrJurisdictionLevel1 { get; set; }

        public virtual string CapacityOrJurisdictionLevel2 { get; set; }

        public virtual decimal? ParticipationPercentage { get; set; }

        public virtual bool IsPEPLevel1 { get; set; }

        public virtual bool IsPEPLevel2 { get; set; }

        public virtual string PEPCategoryLevel1 { get; set; }

        public virtual string PEPCategoryLevel2 { get; set; }

        public virtual string PEPDescriptionLevel1 { get; set; }

        public virtual string PEPDescriptionLevel2 { get; set; }

        public virtual List<CorporateStructureDocument> DocumentsLevel1 { get; set; } = new List<CorporateStructureDocument>();

        public virtual List<CorporateStructureDocument> DocumentsLevel2 { get; set; } = new List<CorporateStructureDocument>();

        public virtual List<CorporateStructureDocument> DocumentsLevel3 { get; set; } = new List<CorporateStructureDocument>();

        public virtual ICollection<CorporateStructureUnderStudy> CorporateStructureUnderStudys { get; set; } = new List<CorporateStructureUnderStudy>();
    }

    /// <summary>
    /// The identification of an individual of a level of a corporate structure.
    /// </summary>
    public class CorporateStructureDocument
    {
        public long? IndividualId { get; set; }

        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }
    }

    /// <summary>
    /// A study of a corporate structure: whether it is in force and whether the structure was found complete.
    /// </summary>
    public class CorporateStructureUnderStudy : Entity<long>
    {
        public virtual long CorporateStructureId { get; set; }

        public virtual bool? Active { get; set; }

        public virtual bool? CompleteStructure { get; set; }
    }

    internal class CorporateStructureConfiguration : IEntityTypeConfiguration<CorporateStructure>
    {
        public void Configure(EntityTypeBuilder<CorporateStructure> builder)
        {
            builder.OwnsMany(c => c.DocumentsLevel1, d => d.ToJson(nameof(CorporateStructure.DocumentsLevel1)));
            builder.OwnsMany(c => c.DocumentsLevel2, d => d.ToJson(nameof(CorporateStructure.DocumentsLevel2)));
            builder.OwnsMany(c => c.DocumentsLevel3, d => d.ToJson(nameof(CorporateStructure.DocumentsLevel3)));
            builder.HasMany(c => c.CorporateStructureUnderStudys).WithOne().HasForeignKey(s => s.CorporateStructureId);
        }
    }
}
