using System;
using Abp.Domain.Entities;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// A person of the tenant's register (an individual or a company), identified by its identification type and
    /// number within a company (empresa) of the tenant.
    /// </summary>
    [EntityTypeConfiguration(typeof(PersonConfiguration))]
    public class Person : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual int? EmpresaId { get; set; }

        public virtual long? SucursalId { get; set; }

        /// <summary>
        /// The tenant of the company group the person belongs to.
        /// </summary>
        public virtual int? CompanyId { get; set; }

        public virtual int TipoPersonaId { get; set; }

        public virtual string PersonType { get; set; }

        public virtual long? TipoDocumentoIdentidadId { get; set; }

        public virtual string DocumentNumber { get; set; }

        public virtual string FirstNames { get; set; }

        public virtual string LastNames { get; set; }

        public virtual DateTime? FechaNacimiento { get; set; }

        public virtual string Nationality { get; set; }

        public virtual string Email { get; set; }

        public virtual string Phone { get; set; }

        public virtual string ExternalCustomerNo { get; set; }

        public virtual long? UserId { get; set; }

        public virtual long? OrganizationUnitId { get; set; }

        public virtual bool IsCustomer { get; set; }

        public virtual bool IsSupplier { get; set; }

        public virtual bool? ActivationFlag { get; set; }

        public virtual string ActivationCode { get; set; }

        public virtual DateTime? ActivationUpdatedTime { get; set; }

        public virtual string Aviso { get; set; }

        public virtual string DemoLogin { get; set; }

        public virtual DateTime? SystemLastModificationTime { get; set; }

        /// <summary>
        /// Marks the person as changed now, as the register's readers see it.
        /// </summary>
        public void MarkModified()
        {
            SystemLastModificationTime = Clock.Now;
        }
    }

    /// <summary>
    /// The persons are the table and columns the raw person lookups name.
    /// </summary>
    internal class PersonConfiguration : IEntityTypeConfiguration<Person>
    {
        public void Configure(EntityTypeBuilder<Person> builder)
        {
            builder.ToTable("base_persons");
            builder.Property(p => p.Id).HasColumnName("id");
            builder.Property(p => p.TenantId).HasColumnName("tenant_id");
            builder.Property(p => p.EmpresaId).HasColumnName("empresa_id");
            builder.Property(p => p.DocumentNumber).HasColumnName("identification");
            builder.Property(p => p.TipoDocumentoIdentidadId).HasColumnName("identification_type_id");
            builder.Property(p => p.SystemLastModificationTime).HasColumnName("system_last_modification_time");
        }
    }
}
