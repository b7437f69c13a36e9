/*
 * Persistence entity for a customer, which must belong to a tenant. It points at its Person by
 * PersonId together with PersonIdTenantId, so the person is keyed by tenant as well as by id. Many
 * descriptive values, such as codes, names and the fiscal document number, are stored on the
 * customer row itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A person of the register as a customer of the tenant.
    /// </summary>
    public class Customer : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// Optional link to the person; the Person property is its navigation.
        /// </summary>
        public virtual long? PersonId { get; set; }

        public virtual int? PersonIdTenantId { get; set; }

        public virtual Person Person { get; set; }

        public virtual long? EntityId { get; set; }

        public virtual long? MatrixConfigurationId { get; set; }

        public virtual bool? IsFromIntranet { get; set; }

        public virtual DateTime? FechaAltaEbank { get; set; }

        public virtual int? CompanyId { get; set; }

        /// <summary>
        /// NotMapped means Company is neither stored nor loaded. On a loaded customer it stays
        /// null, whatever CompanyId holds, until code sets it.
        /// </summary>
        [NotMapped]
        public Tenant Company { get; set; }

        public virtual long? AssignedUserId { get; set; }

        public virtual string PersonType { get; set; }

        public virtual string PersonNumeroDocumentoFiscal { get; set; }

        public virtual string Codigo { get; set; }

        public virtual ICollection<CustomersSucursal> Sucursales { get; set; }

        public virtual long? MainDomicilioId { get; set; }

        public virtual int? EmpresaId { get; set; }

        public virtual int? SucursalId { get; set; }

        public virtual long? PaisId { get; set; }

        public virtual long? DescriptiveId { get; set; }

        public virtual string LegalIdentityName { get; set; }

        public virtual string ComercialName { get; set; }

        public virtual string BusinessName { get; set; }

        public virtual string BusinessCommercialTradeName { get; set; }

        public virtual string Nationality { get; set; }

        /// <summary>
        /// Status and ClientType are plain ints, while ResponsibilityType below is typed as an
        /// enum.
        /// </summary>
        public virtual int Status { get; set; }

        public virtual int ClientType { get; set; }

        public virtual bool CondominioFiscal { get; set; }

        public virtual bool AppliesReport { get; set; }

        public virtual ResponsibilityTypes ResponsibilityType { get; set; }
    }
}
