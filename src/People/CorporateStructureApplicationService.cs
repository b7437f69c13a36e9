/*
 * Serves the tenant-side editor for corporate structures attached to people, along with the lookup
 * data that editor needs. GetCorporateStructureForEdit returns catalog lists (identification
 * types, companies, genders, marital status, location levels) together with either the mapped
 * structure or a blank input. CreateOrUpdateCorporateStructure saves that input.
 * GetCorporateStructureForList and FindPersonByIdentification locate the people a structure
 * relates to, and DeleteCorporateStructure flips the soft-delete flag. Every method except
 * GetRelatedPersonMembership runs its queries inside a unit of work whose tenant filter is set
 * explicitly, usually to the session tenant.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.UI;
using Microsoft.AspNetCore.Identity;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.People.Structures;
using Abp.Runtime.Session;
using Abp.Timing;
using IdentificationType = Peltafen.Compliance.Commons.IdentificationType;
using Abp.Runtime.Validation;
using Abp.Extensions;
using System.Linq;
using Abp.MultiTenancy;

namespace Peltafen.Compliance.People
{

    /// <summary>
    /// Restricts every method to tenant-side callers; the tenant that scopes each query is still
    /// chosen per method.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class CorporateStructureApplicationService : ComplianceAppServiceBase, ICorporateStructureApplicationService
    {
        private readonly IRepository<IdentificationType, long> identificationTypeRepository_;
        private readonly IRepository<Descriptive, long> descriptiveRepository_;
        private readonly IRepository<Empresa> empresaRepository_;
        private readonly IRepository<Person, long> personRepository_;
        private readonly IRepository<Customer, long> customerRepository_;
        private readonly IRepository<Supplier, long> supplierRepository_;
        private readonly IRepository<CorporateStructure, long> corporateStructureRepository_;

        public CorporateStructureApplicationService(IRepository<IdentificationType, long> identificationTypeRepository
            , IRepository<Descriptive, long> descriptiveRepository
            , IRepository<Empresa> empresaRepository,
            IRepository<Person, long> personRepository,
            IRepository<Customer, long> customerRepository,
            IRepository<Supplier, long> supplierRepository,
            IRepository<CorporateStructure, long> corporateStructureRepository)
        {
            identificationTypeRepository_ = identificationTypeRepository;
            descriptiveRepository_ = descriptiveRepository;
            empresaRepository_ = empresaRepository;
            personRepository_ = personRepository;
            customerRepository_ = customerRepository;
            supplierRepository_ = supplierRepository;
            corporateStructureRepository_ = corporateStructureRepository;
        }

        /// <summary>
        /// With several permissions listed, ABP accepts a caller who holds any one of them, so
        /// external supplier users can reach the editor too.
        /// </summary>
        [AbpAuthorize(
           "People.Permissions.CorporateStrucure.Edit",
           "People.Permissions.Suppliers.External"
            )]
        [HttpGet]
        public async Task<CorporateStructureEditDto> GetCorporateStructureForEdit(EntityDto<long> input)
        {
            CorporateStructureEditDto result;

            // The disposable returned by SetTenantId restores the previous tenant filter when the
            // block ends, so the override covers only these queries.
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                // For an unknown id (for example 0 when creating) this yields null, which the
                // branch at 106 turns into an empty input.
                var corporateStructure = (await corporateStructureRepository_.FirstOrDefaultAsync(input.Id));

                // This row is required: if it is missing the call fails before any other data is
                // read, even when the structure itself exists.
                var otherThirdPartyGender = (await descriptiveRepository_.GetAllListAsync(d=> d.PartitionKey == DescriptiveTypeNameKeys.Sexo && d.Sign == "OTHER")).FirstOrDefault();

                if (otherThirdPartyGender == null)
                {
                    throw new UserFriendlyException("No se pudo obtener el descriptivo para Tipo de 'Otro' para tercero");
                }

                // Only the first type whose TipoDocumentoIdentidadSunat is exactly "-" is used;
                // its id is sent to the client alongside the gender id from the previous lookup.
                var otherThirdPartyIdentificationType = (await identificationTypeRepository_.GetAllListAsync(d => d.TipoDocumentoIdentidadSunat == "-")).FirstOrDefault();

                if (otherThirdPartyIdentificationType == null)
                {
                    throw new UserFriendlyException("No se pudo obtener el descriptivo para Tipo Documento de Identidad 'Otro' para tercero");
                }

                // Because && binds tighter than ||, this keeps types with BlockSystem 0 except Id
                // 6, and keeps Id 6 only when its BlockSystem is 1.
                var identificationTypes = await identificationTypeRepository_.GetAllListAsync(i => i.BlockSystem == 0  && i.Id != 6 || i.BlockSystem == 1 && i.Id == 6);
                // Filters on the session tenant explicitly, in addition to whatever filter the
                // unit of work applies.
                var empresas = await empresaRepository_.GetAllListAsync(e => e.TenantId == AbpSession.TenantId);
                var genders = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.Sexo);

                var maritalStatuses = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.EstadoCivil);
                var countries = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.Pais);
                var departments = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.Departamentos);
                var provinces = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.Provincia);
                var districts = await descriptiveRepository_.GetAllListAsync(d => d.PartitionKey == DescriptiveTypeNameKeys.Distrito);

                // The catalog lists are filled the same way whether the structure exists or not,
                // so the client always gets a complete form.
                result = new CorporateStructureEditDto()
                {
                    OtherThirdPartyDescriptiveGenderId = otherThirdPartyGender.Id,
                    OtherThirdPartyIdentificationTypeId = otherThirdPartyIdentificationType.Id,
                    IdentificationTypes = identificationTypes,
                    Companies = empresas,
                    Genders = genders,
                    MaritalStatuses = maritalStatuses,
                    Countries = countries,
                    Departments = departments,
                    Provinces = provinces,
                    Districts = districts
                };

                // An existing structure is mapped into the edit input; otherwise the form starts
                // from a default-constructed input.
                if(null != corporateStructure)
                {
                    var editInput = ObjectMapper.Map<CorporateStructureEditInput>(corporateStructure);

                    result.CorporateStructureEditInput = editInput;

                }
                else
                {
                    var editInput = new CorporateStructureEditInput();

                    result.CorporateStructureEditInput = editInput;

                }
            }

            return result;
        }

        /// <summary>
        /// Acts as an upsert. The match is found by FormularioId, not by entity Id, so one form
        /// holds at most the first structure that matches.
        /// </summary>
        [AbpAuthorize(
           "People.Permissions.CorporateStrucure.Edit",
           "People.Permissions.Suppliers.External"
            )]
        public async Task CreateOrUpdateCorporateStructure(CorporateStructureEditInput input)
        {

            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                try
                {
                    // When several rows share a FormularioId, only the first one returned is
                    // updated.
                    var corporateStructure = await corporateStructureRepository_.FirstOrDefaultAsync(i => i.FormularioId == input.FormularioId);

                    if(null != corporateStructure)
                    {
                        // Maps onto the tracked entity in place; the explicit SaveChangesAsync
                        // writes the update before the method returns.
                        ObjectMapper.Map(input, corporateStructure);

                        await CurrentUnitOfWork.SaveChangesAsync();
                    }
                    else
                    {
                        corporateStructure = ObjectMapper.Map<CorporateStructure>(input);

                        // InsertAndGetIdAsync saves right away so that the new entity has its id
                        // assigned.
                        await corporateStructureRepository_.InsertAndGetIdAsync(corporateStructure);
                    }
                }
                catch(Exception e)
                {
                    // Any failure from the lookup, the mapping or the save becomes a single
                    // user-facing message, with the original exception kept as the inner
                    // exception.
                    throw new UserFriendlyException("No se actualizaron los cambios", e);
                }
            }
        }

        [AbpAuthorize(
           "People.Permissions.CorporateStrucure.Edit",
           "People.Permissions.Suppliers.External"
            )]
        [HttpGet]
        public async Task<CorporateStructureDto[]> GetCorporateStructureForList(long personaJuridicaId)
        {

            // An empty array is returned instead of null when the person is not found or does not
            // qualify.
            var array = new CorporateStructureDto[] { };

            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                // The person must belong to the session tenant and have TipoPersonaId 2; otherwise
                // the list stays empty.
                var personaJuridica = await personRepository_.FirstOrDefaultAsync(p => p.Id == personaJuridicaId && p.TenantId == AbpSession.TenantId && p.TipoPersonaId == 2); 

                if(null != personaJuridica)
                {
                    // Keeps structures of this person that are not deleted and that have at least
                    // one under-study row for the same structure. Using `!= false` means only an
                    // explicit false on Active or CompleteStructure excludes a row.
                    var completeCs = await corporateStructureRepository_.GetAll()
                        .Where(x => x.PersonId == personaJuridica.Id && x.CorporateStructureUnderStudys.Any(a => a.Active != false && a.CompleteStructure != false && a.CorporateStructureId == x.Id) &&  x.IsDeleted == false)
                        .ToArrayAsync();

                    array = this.ObjectMapper.Map<CorporateStructureDto[]>(completeCs);
                }

            }

            return array;

        }

        [AbpAuthorize(
            "People.Permissions.CorporateStrucure.Edit",
            "People.Permissions.Suppliers.External"
            )]
        [HttpPost]
        public async Task<CorporateSructureEditorFindPersonResult> FindPersonByIdentification(FindPersonInput input)
        {
            // Reached only through the not-found path: the found path builds and returns its own
            // result.
            CorporateSructureEditorFindPersonResult result = null;

            // A missing or non-positive type fails with ArgumentException before any query runs.
            if (null == input.IdentificationTypeId || input.IdentificationTypeId <= 0)
            {
                throw new ArgumentException("El tipo de documento es invalido", nameof(input.IdentificationTypeId));
            }

            if (input.IdentificationTypeId > 0 && string.IsNullOrEmpty(input.IdentificationTypeIdentificationNumber) == true)
            {
                throw new ArgumentException("El número de identificación es invalido", nameof(input.IdentificationTypeIdentificationNumber));
            }

            // A TenantId in the input overrides the session tenant, so the search can run against
            // another tenant.
            var tenantId = AbpSession.TenantId;

            if (null != input.TenantId)
            {
                tenantId = input.TenantId;
            }

            // With no tenant from either source, the search is skipped and a not-found result is
            // returned.
            if (null != tenantId)
            {

                using (CurrentUnitOfWork.SetTenantId(tenantId))
                {

                    // Pads Nop to at least four digits, for example 12 becomes "0012".
                    var nop = string.Format("{0:0000}", input.Nop);

                    string identificationTypeIdentificationNumberFormated = input.IdentificationTypeIdentificationNumber;

                    // For types 5, 6 and 7 the stored document number carries the padded Nop as a
                    // suffix, for example "20123" with Nop 12 is searched as "20123-0012".
                    if (input.IdentificationTypeId == 5
                        || input.IdentificationTypeId == 7
                        || input.IdentificationTypeId == 6)
                    {
                        identificationTypeIdentificationNumberFormated = $"{input.IdentificationTypeIdentificationNumber}-{nop}";
                    }

                    // The match is exact on tenant, type and formatted number; the result still
                    // reports the number as it was entered, without the suffix.
                    var p = await personRepository_.FirstOrDefaultAsync(p =>
                    p.TenantId == tenantId
                    && p.TipoDocumentoIdentidadId == input.IdentificationTypeId 
                    && p.DocumentNumber.Equals(identificationTypeIdentificationNumberFormated)
                    );
                    if (null != p)
                    {
                        // Clearing the tenant filter lets the tenant row be read, since tenant
                        // records are not scoped to a tenant.
                        using (CurrentUnitOfWork.SetTenantId(null))
                        {
                            var tenantsRepository = GetService<IRepository<MultiTenancy.Tenant>>();

                            // GetAsync is used rather than FirstOrDefault, so a missing tenant row
                            // throws instead of returning null.
                            var tenant = await tenantsRepository.GetAsync(tenantId.GetValueOrDefault());

                            // A null UserId or OrganizationUnitId becomes 0 before the membership
                            // check. IsOldClient is copied from the person's IsCustomer flag.
                            result = new CorporateSructureEditorFindPersonResult()
                            {
                                Found = true,
                                TenantId = tenantId,
                                IdentificationTypeId = input.IdentificationTypeId,
                                IdentificationTypeIdentificationNumber = input.IdentificationTypeIdentificationNumber,
                                Nop = input.Nop,
                                TenantName = tenant.Name,

                                PersonId = p.Id,
                                TargetHasPermissions = await UserManager.IsInOrganizationUnitAsync(p.UserId.GetValueOrDefault(), p.OrganizationUnitId.GetValueOrDefault()),
                                IsOldClient = p.IsCustomer

                            };

                            return result;

                        }

                    }
                }
            }

            // Returned for a missing tenant or an unmatched person. It carries the resolved tenant
            // id and IsTargetTenant set to false.
            result = new CorporateSructureEditorFindPersonResult()
            {
                Found = false,
                IdentificationTypeId = input.IdentificationTypeId,
                IdentificationTypeIdentificationNumber = input.IdentificationTypeIdentificationNumber,
                Nop = input.Nop,
                TenantId = tenantId,
                IsTargetTenant = false,

            };

            return result;
        }

        [AbpAuthorize(
            "People.Permissions.CorporateStrucure.Edit",
            "People.Permissions.Suppliers.External"
            )]
        [HttpPost]
        public async Task DeleteCorporateStructure(EntityDto<long> input)
        {
            // The lookup is scoped to the session tenant, so only ids from the caller's tenant are
            // matched.
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                var cs = await corporateStructureRepository_.FirstOrDefaultAsync(i => i.Id == input.Id);

                // Toggles the flag rather than setting it, so a second call on the same id
                // restores the structure.
                cs.IsDeleted = !cs.IsDeleted;

                await CurrentUnitOfWork.SaveChangesAsync();
            }
        }

        [AbpAuthorize(
            "People.Permissions.CorporateStrucure.Edit",
            "People.Permissions.Suppliers.External"
            )]
        [HttpGet]
        public async Task<CorporateStructureMembershipDto> GetRelatedPersonMembership(long relatedPersonId)
        {
            // The person is only checked for existence; none of its fields are copied into the
            // result.
            var relatedPerson = await personRepository_.FirstOrDefaultAsync(p => p.Id == relatedPersonId);
            if (null == relatedPerson) throw new ArgumentException("No se encuentra la persona", nameof(relatedPersonId));

            var result = new CorporateStructureMembershipDto()
            {
                RelatedPersonId = relatedPersonId,
            };

            return result;
        }
    }
}
