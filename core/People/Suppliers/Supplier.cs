/*
 * EF Core entity for a supplier: a tenant-owned record that points at a Person, with its codes,
 * names, state and due diligence result. It also holds dynamic form data through its base class.
 * The EntityTypeConfiguration attribute makes EF apply SupplierConfiguration, which links the
 * supplier to its due diligence processes through their ProcessId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.People.DueDilligence;

namespace Peltafen.Compliance.People.Suppliers
{
    /// <summary>
    /// A person of the register as a supplier of the tenant.
    /// </summary>
    [EntityTypeConfiguration(typeof(SupplierConfiguration))]
    public class Supplier : DynFormDataEntity, IMustHaveTenant
    {
        /// <summary>
        /// Required by IMustHaveTenant; ABP's tenant filter hides suppliers of other tenants from
        /// queries.
        /// </summary>
        public virtual int TenantId { get; set; }

        public virtual long? PersonId { get; set; }

        public virtual int? PersonIdTenantId { get; set; }

        public virtual Person Person { get; set; }

        public virtual long? MatrixConfigurationId { get; set; }

        public virtual bool? IsFromIntranet { get; set; }

        public virtual int? CompanyId { get; set; }

        /// <summary>
        /// Not stored or loaded by EF, so it is null after a query until code sets it.
        /// </summary>
        [NotMapped]
        public Tenant Company { get; set; }

        public virtual long? AssignedUserId { get; set; }

        public virtual string PersonType { get; set; }

        public virtual string PersonNumeroDocumentoFiscal { get; set; }

        public virtual string Codigo { get; set; }

        public virtual ICollection<SuppliersSucursal> Sucursales { get; set; }

        public virtual DueDilligenceProcessResult? DueDilligenceResult { get; set; }

        public virtual long? MainDomicilioId { get; set; }

        public virtual int? EbankAltaTenantId { get; set; }

        public virtual int? EmpresaId { get; set; }

        public virtual int? SucursalId { get; set; }

        public virtual long? DescriptiveId { get; set; }

        public virtual string SupplierName { get; set; }

        public virtual string BusinessName { get; set; }

        public virtual string BusinessCommercialTradeName { get; set; }

        public virtual string Nationality { get; set; }

        public virtual int? State { get; set; }

        public virtual bool? TradeHistoryResult { get; set; }

        /// <summary>
        /// Starts empty, so processes can be added to a new supplier before it is saved.
        /// </summary>
        public virtual ICollection<DueDilligenceProcess> DueDilligenceProcess { get; set; } = new List<DueDilligenceProcess>();
    }

    internal class SupplierConfiguration : IEntityTypeConfiguration<Supplier>
    {
        public void Configure(EntityTypeBuilder<Supplier> builder)
        {
            // One-to-many with no navigation back to the supplier: each DueDilligenceProcess row
            // holds the supplier's Id in ProcessId.
            builder.HasMany(s => s.DueDilligenceProcess).WithOne().HasForeignKey(d => d.ProcessId);
        }
    }
}
