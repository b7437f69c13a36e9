/*
 * Defines a per-tenant identification document type with a display order, a data kind and a color,
 * and sets how EF Core stores the color. Types are soft-deletable full-audited entities with a
 * long key, and each belongs to exactly one tenant.
 */
using System.Drawing;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Peltafen.Compliance.Commons
{
    [EntityTypeConfiguration(typeof(IdentificationTypeConfiguration))]
    public class IdentificationType : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual int IdentificationTypeInt { get; set; }

        public virtual bool IdentificationTypeSetupMandatory { get; set; }

        public virtual bool ItBelongsToDynamicTabPerson { get; set; }

        public virtual Color Color { get; set; }

        /// <summary>
        /// The code of the type at the tax authority; "-" for the type of a third party of another kind.
        /// </summary>
        public virtual string TipoDocumentoIdentidadSunat { get; set; }

        public virtual int BlockSystem { get; set; }

        public virtual IdentificationDataType DataType { get; set; }

        public virtual int Order { get; set; }
    }

    internal class IdentificationTypeConfiguration : IEntityTypeConfiguration<IdentificationType>
    {
        public void Configure(EntityTypeBuilder<IdentificationType> builder)
        {
            // Stores the color as its 32-bit ARGB integer: Color.Red becomes 0xFFFF0000 and is
            // saved as -65536. The color read back is built from ARGB alone, so it has Color.Red's
            // value but lacks the known-color name and compares unequal to Color.Red under ==.
            builder.Property(t => t.Color).HasConversion(c => c.ToArgb(), argb => Color.FromArgb(argb));
        }
    }
}
