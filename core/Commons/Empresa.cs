/*
 * Maps the company entity to the base_companies table, with snake_case names for the id, tenant
 * and parent-company columns. The EntityTypeConfiguration attribute links the entity to its
 * configuration class, so EF Core applies it when building the model. Companies are soft-deletable
 * full-audited entities with an int key and an optional tenant.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Peltafen.Compliance.Commons
{
    [EntityTypeConfiguration(typeof(EmpresaConfiguration))]
    public class Empresa : FullAuditedEntity, IMayHaveTenant
    {
        /// <summary>
        /// Null for a company held by the host rather than by a tenant.
        /// </summary>
        public virtual int? TenantId { get; set; }

        public virtual string Nombre { get; set; }

        public virtual string Email { get; set; }

        public virtual string ImageCorreo { get; set; }

        public virtual string Web { get; set; }

        public virtual string BackgroundGraphicCard { get; set; }

        public virtual string BackgroundGraphicCertificate { get; set; }

        public virtual string TradeName { get; set; }

        public virtual string BussinesName { get; set; }

        public virtual string TaxId { get; set; }

        public virtual string Code { get; set; }

        public virtual bool IsActive { get; set; }

        /// <summary>
        /// Optional link to a Descriptive entry by its long id.
        /// </summary>
        public virtual long? DescriptiveId { get; set; }

        /// <summary>
        /// The parent company (matriz) of a company of a group.
        /// </summary>
        public virtual int? EmpresaMatrizId { get; set; }
    }

    /// <summary>
    /// The companies are the table and columns the raw person lookups name.
    /// </summary>
    internal class EmpresaConfiguration : IEntityTypeConfiguration<Empresa>
    {
        public void Configure(EntityTypeBuilder<Empresa> builder)
        {
            builder.ToTable("base_companies");
            // Only these three columns are renamed; every other property keeps its property name
            // as its column name.
            builder.Property(e => e.Id).HasColumnName("id");
            builder.Property(e => e.TenantId).HasColumnName("tenant_id");
            builder.Property(e => e.EmpresaMatrizId).HasColumnName("empresa_matriz_id");
        }
    }
}
