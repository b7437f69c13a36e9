/*
 * Persistence entity for an address of a person, owned by a tenant. The person is keyed by
 * PersonId together with PersonTenantId. Country and province appear twice, as optional ids
 * (PaisId, ProvinciaId) and as text (Country, Province), and nothing here keeps the two in step.
 */
using Abp.Domain.Entities;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// An address of a person.
    /// </summary>
    public class Domicilio : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PersonId { get; set; }

        public virtual int PersonTenantId { get; set; }

        /// <summary>
        /// Required here, though DomicilioEditDto makes it optional.
        /// </summary>
        public virtual long DomicilioTypeId { get; set; }

        public virtual int? EmpresaId { get; set; }

        public virtual long? PaisId { get; set; }

        public virtual long? ProvinciaId { get; set; }

        public virtual string City { get; set; }

        public virtual string Country { get; set; }

        public virtual string District { get; set; }

        public virtual string Province { get; set; }

        public virtual string PrimaryStreetName { get; set; }

        public virtual string PrimaryStreetNumber { get; set; }

        public virtual string SecundaryStreetName { get; set; }

        public virtual string SecundaryStreetNumber { get; set; }

        public virtual string FloorAndApartment { get; set; }

        public virtual string PostalCode { get; set; }

        /// <summary>
        /// Held as one string. The DTOs' latitude and longitude numbers are separate members, and
        /// nothing here converts between the two forms.
        /// </summary>
        public virtual string Geolocation { get; set; }

        public virtual string CountryLevel1Name { get; set; }

        public virtual string CountryLevel2Name { get; set; }

        public virtual string CountryLevel3Name { get; set; }

        public virtual bool IsSecondaryDomicile { get; set; }
    }
}
