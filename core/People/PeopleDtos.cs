/*
 * Data shapes for people, their addresses and activities, and the external persons list. ABP's
 * AutoMap attributes let AutoMapper copy same-named members. DomicilioDto and PersonActividadDto
 * map both ways, the Edit DTOs only from their entities, and PersonEditInput only onto Person.
 * Members with no same-named source stay at their defaults for the calling code to set.
 * ExternalPersonListViewDto is the one type with behaviour: GetEntity finds the customer or
 * supplier of its person, which can be passed as the entity to
 * ExternalPersonsAppService.GetListPersonLastNotas to fill NotasDesactivacion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Maps both ways with Domicilio. TenantId is nullable here though required on the entity, and
    /// AutoMapper turns a null int? into 0 when copying back.
    /// </summary>
    [AutoMap(typeof(Domicilio))]
    public class DomicilioDto : EntityDto<long>
    {
        public long PersonId { get; set; }

        public int PersonTenantId { get; set; }

        public int? TenantId { get; set; }

        public long DomicilioTypeId { get; set; }

        /// <summary>
        /// A separate DescriptiveDto sits next to the plain DomicilioTypeId, and nothing here keeps
        /// the two matching.
        /// </summary>
        public DescriptiveDto DomicilioTypeDto { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Province { get; set; }

        public string PrimaryStreetName { get; set; }

        public string PrimaryStreetNumber { get; set; }

        public string PostalCode { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Carries an Id beside a DomicilioDto that has its own Id; nothing here requires the two to be
    /// equal.
    /// </summary>
    public class DomicilioEditInput
    {
        public long Id { get; set; }

        public DomicilioDto Domicilio { get; set; }
    }

    /// <summary>
    /// Filled from a Domicilio but never mapped back. Domicilio holds location as one Geolocation
    /// string, and no member here reads it into LocationLat and LocationLng.
    /// </summary>
    [AutoMapFrom(typeof(Domicilio))]
    public class DomicilioEditDto : EntityDto<long>
    {
        public long PersonId { get; set; }

        public int PersonTenantId { get; set; }

        public string DomicilyTypeCode { get; set; }

        /// <summary>
        /// Optional here, though the entity's DomicilioTypeId is required.
        /// </summary>
        public long? DomicilioTypeId { get; set; }

        public string DomicilioTypeText { get; set; }

        public string Codigo { get; set; }

        public string MailAddress { get; set; }

        public string MainAddress { get; set; }

        public string Referencia { get; set; }

        public double? LocationLat { get; set; }

        public double? LocationLng { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Province { get; set; }

        public string PrimaryStreetName { get; set; }

        public string PrimaryStreetNumber { get; set; }

        public string PostalCode { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Paged by SkipCount and MaxResultCount from PagedResultRequestDto. PersonId and
    /// PersonIdTenantId together name the person.
    /// </summary>
    public class DomicilioListInput : PagedResultRequestDto
    {
        public long PersonId { get; set; }

        public int PersonIdTenantId { get; set; }
    }

    /// <summary>
    /// Maps only onto Person. TipoPersonaId is a plain int, so a missing value arrives as 0, while
    /// the other ids are nullable.
    /// </summary>
    [AutoMapTo(typeof(Person))]
    public class PersonEditInput
    {
        public long? Id { get; set; }

        public int? EmpresaId { get; set; }

        public int? CompanyId { get; set; }

        /// <summary>
        /// SucursalId is long? here but int? on Customer.
        /// </summary>
        public long? SucursalId { get; set; }

        public string PersonType { get; set; }

        public long? TipoDocumentoIdentidadId { get; set; }

        public string DocumentNumber { get; set; }

        public string FirstNames { get; set; }

        public string LastNames { get; set; }

        public int TipoPersonaId { get; set; }

        public DateTime? FechaNacimiento { get; set; }

        public string Nationality { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string ExternalCustomerNo { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Filled from a Person. IsCustomer and IsSupplier are separate flags, so one person can show
    /// as both.
    /// </summary>
    [AutoMapFrom(typeof(Person))]
    public class PersonDto2 : EntityDto<long>
    {
        public int TenantId { get; set; }

        public int? CompanyId { get; set; }

        public long? SucursalId { get; set; }

        public string PersonType { get; set; }

        public string DocumentNumber { get; set; }

        public string FirstNames { get; set; }

        public string LastNames { get; set; }

        public int TipoPersonaId { get; set; }

        public DateTime? FechaNacimiento { get; set; }

        public string Nationality { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string ExternalCustomerNo { get; set; }

        public bool IsCustomer { get; set; }

        public bool IsSupplier { get; set; }

        public bool? ActivationFlag { get; set; }

        public string SucursalCode { get; set; }

        public string CompanyCode { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Bundles one person with the identification types and Empresas to choose from. It also holds
    /// separate individual and company detail objects, either of which may be null.
    /// </summary>
    public class PersonEditDto
    {
        public PersonDto2 Person { get; set; }

        public List<IdentificationType> IdentificationTypes { get; set; }

        public List<EmpresaDto> Empresas { get; set; }

        public PersonIndividualDto PersonIndividual { get; set; }

        public PersonCompanyDto PersonCompany { get; set; }
    }

    public class PersonIndividualDto
    {
        /// <summary>
        /// A plain DateTime, so when not set it reads DateTime.MinValue, unlike the nullable
        /// FechaNacimiento on PersonDto2.
        /// </summary>
        public DateTime BirthDate { get; set; }

        public long? GenreId { get; set; }

        public string ResidenceCountryName { get; set; }

        public string GenreDescription { get; set; }

        public string Nationality { get; set; }

        public string ExternalRelationshipType { get; set; }

        public string LastNames { get; set; }

        public string FirstNames { get; set; }

        public string PersonCode { get; set; }

        public string SegundoApellido { get; set; }
    }

    public class PersonCompanyDto
    {
        /// <summary>
        /// Also a plain DateTime, reading DateTime.MinValue when not set.
        /// </summary>
        public DateTime LegalIdentityDate { get; set; }

        public string NationalityCode { get; set; }

        public string NationalityName { get; set; }

        public string LegalType { get; set; }

        public string LegalTypeCode { get; set; }

        public string ResidenceCountryName { get; set; }

        public string LegalIdentityName { get; set; }

        public string ComercialName { get; set; }
    }

    /// <summary>
    /// One flat type holding both individual and company fields. IsIndividual is a separate flag,
    /// and nothing here clears the fields of the other kind.
    /// </summary>
    public class PersonViewerDto
    {
        public bool IsIndividual { get; set; }

        public string BirthNationalityName { get; set; }

        public string GenreName { get; set; }

        public string RelationshipName { get; set; }

        public string Phone { get; set; }

        public string Office { get; set; }

        public string Email { get; set; }

        public string LegalTypeName { get; set; }

        public string CompanyEmail { get; set; }

        public string CompanyPhone { get; set; }

        public string CompanyWebSite { get; set; }

        public string IdentificationName { get; set; }

        public bool IsCustomer { get; set; }

        public bool IsSupplier { get; set; }
    }

    /// <summary>
    /// Paged search input; the text filters and the nullable ActivationFlag are all optional.
    /// </summary>
    public class PersonListInput : PagedResultRequestDto
    {
        public string SearchText { get; set; }

        public int HostPortalSource { get; set; }

        public string EntityType { get; set; }

        public bool? ActivationFlag { get; set; }

        public string PersonType { get; set; }
    }

    /// <summary>
    /// Flat row of the external persons list, mixing person fields, company contact fields and the
    /// person and customer dynamic form data.
    /// </summary>
    public class ExternalPersonListViewDto
    {
        public long Id { get; set; }

        public int TenantId { get; set; }

        public int? CompanyId { get; set; }

        public string SearchCode { get; set; }

        public string PersonType { get; set; }

        public string ActivationCode { get; set; }

        public string CompanyName { get; set; }

        public bool? ActivationFlag { get; set; }

        public DateTime? ActivationUpdatedTime { get; set; }

        public DynFormData PersonDynFormData { get; set; }

        public DynFormData CustomersDynFormData { get; set; }

        public string CommomPersonCode { get; set; }

        public string LastName { get; set; }

        public string SegundoApellido { get; set; }

        public string FirstName { get; set; }

        public string ActionMethod { get; set; }

        public string Aviso { get; set; }

        public string ComercialName { get; set; }

        public string CompanyEmail { get; set; }

        public string CompanyPhone { get; set; }

        public string CompanyWebSite { get; set; }

        public string DemoLogin { get; set; }

        public string State { get; set; }

        public string InnerCode { get; set; }

        public string LegalIdentityName { get; set; }

        public long? ActivatorUserId { get; set; }

        /// <summary>
        /// Banned, IsCustomer and IsSupplier are nullable, so each has an unknown state besides
        /// true and false.
        /// </summary>
        public bool? Banned { get; set; }

        public bool? IsCustomer { get; set; }

        public bool? IsSupplier { get; set; }

        public DateTime? FechaAltaEbank { get; set; }

        public DateTime? FechaBajaEbank { get; set; }

        public DateTime? LegalIdentityDate { get; set; }

        /// <summary>
        /// Not filled here. GetListPersonLastNotas returns a list of this type for the entity
        /// GetEntity finds.
        /// </summary>
        public List<string> NotasDesactivacion { get; set; }

        /// <summary>
        /// The customer (or, for a supplier event, the supplier) of this person.
        /// </summary>
        public async Task<object> GetEntity(int eventType, IRepository<Customer, long> customerRepository, IRepository<Supplier, long> supplierRepository)
        {
            // Only EventType.WsSupplier reads suppliers; every other value, unknown ones included,
            // reads customers.
            if (eventType == (int)EventType.WsSupplier)
            {
                // Matches PersonId against this row's Id, so Id must hold the person's id. Returns
                // the first match, or null when there is none.
                return await supplierRepository.FirstOrDefaultAsync(x => x.PersonId == Id);
            }

            return await customerRepository.FirstOrDefaultAsync(x => x.PersonId == Id);
        }
    }

    /// <summary>
    /// Every member is optional: a person may be sought by identification type and number, tenant,
    /// Nop, form data or person type.
    /// </summary>
    public class FindPersonInput
    {
        public long? IdentificationTypeId { get; set; }

        public string IdentificationTypeIdentificationNumber { get; set; }

        public int? TenantId { get; set; }

        public int? Nop { get; set; }

        public DynFormData DynamicFormData { get; set; }

        public string PersonType { get; set; }
    }

    /// <summary>
    /// Maps both ways with PersonActividad. PersonActividadEditDto has the same members but is only
    /// filled from the entity.
    /// </summary>
    [AutoMap(typeof(PersonActividad))]
    public class PersonActividadDto : EntityDto<long>
    {
        public long PersonId { get; set; }

        public int PersonTenantId { get; set; }

        /// <summary>
        /// DescriptiveId is required, and DescriptiveDescription sits beside it; nothing here keeps
        /// the two matching.
        /// </summary>
        public long DescriptiveId { get; set; }

        public string DescriptiveDescription { get; set; }

        public bool? ActividadPrincipal { get; set; }
    }

    [AutoMapFrom(typeof(PersonActividad))]
    public class PersonActividadEditDto : EntityDto<long>
    {
        public long PersonId { get; set; }

        public int PersonTenantId { get; set; }

        public long DescriptiveId { get; set; }

        public string DescriptiveDescription { get; set; }

        public bool? ActividadPrincipal { get; set; }
    }

    /// <summary>
    /// Wraps a single activity; unlike DomicilioEditInput, it has no separate Id.
    /// </summary>
    public class PersonActividadEditInput
    {
        public PersonActividadDto Actividad { get; set; }
    }

    /// <summary>
    /// Paged like DomicilioListInput and keyed by the same person pair.
    /// </summary>
    public class PersonActividadListInput : PagedResultRequestDto
    {
        public long PersonId { get; set; }

        public int PersonIdTenantId { get; set; }
    }

    /// <summary>
    /// Left unset, PersonId reads 0 while the nullable tenant and identification members read null,
    /// so read them together with Found.
    /// </summary>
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

    /// <summary>
    /// Holds only the related person's id.
    /// </summary>
    public class CorporateStructureMembershipDto
    {
        public long RelatedPersonId { get; set; }
    }
}
