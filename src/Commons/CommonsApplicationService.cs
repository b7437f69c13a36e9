/*
 * Exposes ABP application-service endpoints that maintain reference data: descriptive lookup rows,
 * empresas and their sucursales, plus two geography catalogues (Country/State/City and
 * Pais/Provincia). Each editable entity follows the same shape: a CreateOrUpdate that inserts when
 * Id is below 1 and otherwise maps the input onto the loaded row, a Delete, and a Recover that
 * reads with the soft-delete filter off and clears IsDeleted. Each also has a permission-protected
 * list for administration (paged except for descriptives) and an anonymous, active-only list for
 * dropdowns. All methods share the injected repositories and the ambient ABP unit of work and
 * session, and several pin the unit of work's tenant to the session tenant before touching data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.Linq.Extensions;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Parameterization;
using Peltafen.Compliance.Parameterization.Dto.Geo;
using Peltafen.Compliance.Parameterization.Geo;
using System.Linq;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Extensions;

namespace Peltafen.Compliance.Commons
{
    [MultiTenancySideAttribute(MultiTenancySides.Tenant)]
    public partial class CommonsApplicationService : ComplianceAppServiceBase, ICommonsApplicationService
    {
        /// <summary>
        /// Receives one repository per entity the service reads or writes, plus the provider that
        /// describes the descriptive tables; Country/State/City and Pais/Provincia are separate
        /// repositories, so the two geography catalogues never share rows here.
        /// </summary>
        public CommonsApplicationService(
            DescriptiveTablesProvider descriptiveTablesProvider,
            IRepository<Country, long> countryRepository,
            IRepository<State, long> stateRepository,
            IRepository<City, long> cityRepository,
            IRepository<Descriptive, long> descriptiveRepository,
            IRepository<Empresa> empresaRepository,
            IRepository<Sucursal> sucursalRepository,
            IRepository<Pais, long> paisRepository,
            IRepository<Provincia, long> provinciaRepository
            )
        {
            _descriptiveTablesProvider = descriptiveTablesProvider;
            _countryRepository = countryRepository;
            _stateRepository = stateRepository;
            _cityRepository = cityRepository;
            _descriptiveRepository = descriptiveRepository;
            _empresaRepository = empresaRepository;
            _sucursalRepository = sucursalRepository;
            _paisRepository = paisRepository;
            _provinciaRepository = provinciaRepository;
        }




        #region Descriptive Table

        #region Descriptive CRUD

        /// <summary>
        /// Upsert keyed on input.Id: an Id of 0 (or any value below 1) creates a new row, while an
        /// Id such as 7 loads row 7 and copies the input's mapped members onto it, so the entity is
        /// updated in place rather than replaced.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<DescriptiveDto> CreateOrUpdateDescriptive(DescriptiveEditInput input)
        {
            Descriptive descriptivo;

            if (input.Id < 1)
            {
                // A new entity is built entirely from the input, so any member the mapping does
                // not fill keeps its type default.
                descriptivo = ObjectMapper.Map<Descriptive>(input);
                await _descriptiveRepository.InsertAsync(descriptivo);
            }
            else
            {
                // GetAsync is used instead of FirstOrDefaultAsync, so an unknown Id ends the call
                // with ABP's not-found error rather than silently creating a row.
                descriptivo = await _descriptiveRepository.GetAsync(input.Id);
                ObjectMapper.Map(input, descriptivo);
            }
            // Saving before mapping back makes the database assign the new row's key, so the
            // returned DTO carries the real Id instead of 0 for inserts.
            await CurrentUnitOfWork.SaveChangesAsync();
            return ObjectMapper.Map<DescriptiveDto>(descriptivo);
        }

        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task DeleteDescriptive(EntityDto input)
        {
            // Loading first means a missing Id raises the not-found error before any delete is
            // attempted; the row stays recoverable through RecoverDeletedDescriptive because that
            // method looks for an IsDeleted flag to clear.
            var descriptivo = await _descriptiveRepository.GetAsync(input.Id);
            await _descriptiveRepository.DeleteAsync(descriptivo);
        }

        /// <summary>
        /// Administrative listing that, unlike GetDescriptivesForSelect, includes inactive rows and
        /// returns the whole match set without paging.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<DescriptiveDto[]> GetDescriptivesForList(DescriptiveListInput input)
        {
            // WhereIf adds each predicate only when its condition is true: PartitionKey narrows to
            // an exact partition, while Filter is a substring match against partition, code or
            // name, so filter "AR" also matches a partition whose key merely contains "AR".
            var query = _descriptiveRepository.GetAll()
                .WhereIf(!input.PartitionKey.IsWhiteSpace(), m => m.PartitionKey == input.PartitionKey)
                .WhereIf(!input.Filter.IsWhiteSpace(),
                    m => m.PartitionKey.Contains(input.Filter)
                    || m.Code.Contains(input.Filter)
                    || m.Name.Contains(input.Filter));
            // Sorting by partition then code keeps rows of the same table together, with codes in
            // order inside each group.
            var selectedElements = await query.OrderBy(i => i.PartitionKey).ThenBy(i => i.Code).ToArrayAsync();
            return ObjectMapper.Map<DescriptiveDto[]>(selectedElements);
        }

        /// <summary>
        /// Anonymous dropdown source: only active rows are returned, and both arguments are
        /// optional narrowing conditions applied through WhereIf.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<DescriptiveDto[]> GetDescriptivesForSelect(string partitionKey, string filter)
        {
            var query = _descriptiveRepository.GetAll().Where(b => b.IsActive)
                .WhereIf(!filter.IsWhiteSpace(),
                    m => m.PartitionKey.Contains(filter)
                    || m.Code.Contains(filter)
                    || m.Name.Contains(filter))
                .WhereIf(!partitionKey.IsWhiteSpace(), m => m.PartitionKey == partitionKey);
            var selectedElements = await query.OrderBy(i => i.PartitionKey).ThenBy(i => i.Code).ToArrayAsync();
            return ObjectMapper.Map<DescriptiveDto[]>(selectedElements);
        }

        /// <summary>
        /// Delegates entirely to DescriptiveTablesProvider, which supplies the grouped table
        /// descriptors the administration screen uses.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpGet]
        public async Task<DescriptiveGroupDto[]> GetDescriptiveTables()
        {
            return await _descriptiveTablesProvider.GetDescriptiveTablesDescriptorsAsync();
        }

        /// <summary>
        /// Undelete for descriptives; the same pattern is repeated for empresas, paises, provincias
        /// and sucursales.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task RecoverDeletedDescriptive(EntityDto input)
        {
            // Switching off the SoftDelete filter is what lets the lookup find a row already
            // marked deleted; the using block restores the filter when it ends.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var descriptivo = await _descriptiveRepository.FirstOrDefaultAsync(input.Id);
                // The change is made on the tracked entity, so it is written when the surrounding
                // ABP unit of work completes.
                descriptivo.IsDeleted = false;
            }
        }

        #endregion

        #endregion
        
        #region Empresa CRUD

        /// <summary>
        /// Same insert-or-update rule as descriptives (Id below 1 means new), but run with the unit
        /// of work's tenant set to the session tenant so reads and inserts happen under that
        /// tenant.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<EmpresaDto> CreateOrUpdateEmpresa(EmpresaEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                Empresa empresa;

                if (input.Id < 1)
                {
                    empresa = ObjectMapper.Map<Empresa>(input);
                    await _empresaRepository.InsertAsync(empresa);
                }
                else
                {
                    empresa = await _empresaRepository.GetAsync(input.Id);
                    ObjectMapper.Map(input, empresa);
                }
                // Saving inside the tenant scope assigns the key of a new empresa before it is
                // mapped into the returned DTO.
                await CurrentUnitOfWork.SaveChangesAsync();
                return ObjectMapper.Map<EmpresaDto>(empresa);
            }
        }

        /// <summary>
        /// Runs without an explicit tenant scope, so the lookup relies on the ambient tenant
        /// filters of the unit of work.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task DeleteEmpresa(EntityDto input)
        {
            var empresa = await _empresaRepository.GetAsync(input.Id);
            await _empresaRepository.DeleteAsync(empresa);
        }

        /// <summary>
        /// Returns the full EmpresaDto for one Id; an unknown Id surfaces as ABP's not-found error
        /// from GetAsync.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpGet]
        public async Task<EmpresaDto> GetEmpresaForEdit(EntityDto input)
        {
            var empresa = await _empresaRepository.GetAsync(input.Id);
            return ObjectMapper.Map<EmpresaDto>(empresa);
        }

        /// <summary>
        /// Anonymous dropdown of active empresas ordered by TradeName.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<EmpresaDto[]> GetEmpresasForSelect()
        {
            return ObjectMapper.Map<EmpresaDto[]>(await _empresaRepository.GetAll().OrderBy(i => i.TradeName).Where(m => m.IsActive).ToArrayAsync());
        }

        /// <summary>
        /// Paged administration list; the filter is a substring match on TaxId, BussinesName or
        /// TradeName.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<PagedResultDto<EmpresaDto>> GetEmpresasForUIList(EmpresaListInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                var query = _empresaRepository.GetAll()
                    .WhereIf(!input.Filter.IsWhiteSpace(),
                        m => m.TaxId.Contains(input.Filter)
                        || m.BussinesName.Contains(input.Filter)
                        || m.TradeName.Contains(input.Filter));
                // Counting before PageBy makes TotalCount reflect every matching row, not just the
                // page: with 45 matches, a page size of 10 and a skip of 20, rows 21 to 30 are
                // returned with a total of 45.
                var count = await query.CountAsync();
                // CreationTime gives oldest-first order, and TaxId breaks ties so pages stay
                // stable between requests.
                var selectedElements = await query.OrderBy(i => i.CreationTime).ThenBy(i => i.TaxId).PageBy(input).ToListAsync();
                return new PagedResultDto<EmpresaDto>(count, ObjectMapper.Map<EmpresaDto[]>(selectedElements));
            }
        }

        /// <summary>
        /// Clears IsDeleted on an empresa found with the soft-delete filter disabled, leaving the
        /// write to the ambient unit of work.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task RecoverDeletedEmpresa(EntityDto input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var empresa = await _empresaRepository.FirstOrDefaultAsync(input.Id);
                empresa.IsDeleted = false;
            }
        }

        #endregion

        #region pais

        /// <summary>
        /// Upsert for paises under the session tenant; it returns nothing, so callers get no Id
        /// back after an insert.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task CreateOrUpdatePais(PaisEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                Pais pais;

                // An Id below 1 inserts a new pais, otherwise the existing one is loaded and
                // overwritten from the input.
                if (input.Id < 1)
                {
                    pais = ObjectMapper.Map<Pais>(input);
                    await _paisRepository.InsertAsync(pais);
                }
                else
                {
                    pais = await _paisRepository.GetAsync(input.Id);
                    ObjectMapper.Map(input, pais);
                }
            }
        }

        /// <summary>
        /// Paises use long keys, hence EntityDto&lt;long&gt; here instead of the int-keyed
        /// EntityDto used for empresas and sucursales.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task DeletePais(EntityDto<long> input)
        {
            var pais = await _paisRepository.GetAsync(input.Id);
            await _paisRepository.DeleteAsync(pais);
        }

        /// <summary>
        /// Returns the entity mapped back into its edit input type so the same shape can be posted
        /// to CreateOrUpdatePais.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpGet]
        public async Task<PaisEditInput> GetPaisForEdit(EntityDto<long> input)
        {
            var pais = await _paisRepository.GetAsync(input.Id);
            return ObjectMapper.Map<PaisEditInput>(pais);
        }

        /// <summary>
        /// Paged list of paises under the session tenant, filtered by a substring of PaisName.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<PagedResultDto<PaisDto>> GetPaisesForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                // AsNoTracking fits a read-only listing: the rows are only mapped to DTOs, so
                // change tracking would add cost without use.
                var query = _paisRepository.GetAll().AsNoTracking()
                    .WhereIf(!input.Filter.IsWhiteSpace(), m => m.PaisName.Contains(input.Filter));
                // Total is taken before paging so the client can compute the number of pages.
                var count = await query.CountAsync();
                var selectedElements = await query.OrderBy(i => i.PaisName).PageBy(input).ToListAsync();

                return new PagedResultDto<PaisDto>(count, ObjectMapper.Map<List<PaisDto>>(selectedElements));

            }
        }

        /// <summary>
        /// Anonymous dropdown of active paises ordered by name.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<PaisDto[]> GetPaisesForSelect()
        {
            return ObjectMapper.Map<PaisDto[]>(await _paisRepository.GetAll().OrderBy(i => i.PaisName).Where(m => m.IsActive).ToArrayAsync());
        }

        /// <summary>
        /// Clears IsDeleted on a pais located with the soft-delete filter disabled.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task RecoverPais(EntityDto<long> input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var pais = await _paisRepository.FirstOrDefaultAsync(input.Id);
                pais.IsDeleted = false;
            }
        }

        #endregion

        #region Provincia

        /// <summary>
        /// Upsert for provincias with the same Id rule and tenant scope as CreateOrUpdatePais;
        /// nothing is returned.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task CreateOrUpdateProvincia(ProvinciaEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                Provincia provincia;

                if (input.Id < 1)
                {
                    provincia = ObjectMapper.Map<Provincia>(input);
                    await _provinciaRepository.InsertAsync(provincia);
                }
                else
                {
                    provincia = await _provinciaRepository.GetAsync(input.Id);
                    ObjectMapper.Map(input, provincia);
                }
            }
        }

        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task DeleteProvincia(EntityDto<long> input)
        {
            var provincia = await _provinciaRepository.GetAsync(input.Id);
            await _provinciaRepository.DeleteAsync(provincia);
        }

        [AbpAuthorize("Commons.Parametrization")]
        [HttpGet]
        public async Task<ProvinciaEditInput> GetProvinciaForEdit(EntityDto<long> input)
        {
            var provincia = await _provinciaRepository.GetAsync(input.Id);
            return ObjectMapper.Map<ProvinciaEditInput>(provincia);
        }

        /// <summary>
        /// Paged list of provincias for one pais under the session tenant.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<PagedResultDto<ProvinciaDto>> GetProvinciasForList(ProvinciaListInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                // The PaisId condition is applied unconditionally, so a PaisId with no provincias
                // yields an empty page and a total of 0; only the name filter is optional.
                var query = _provinciaRepository.GetAll().AsNoTracking()
                    .WhereIf(!input.Filter.IsWhiteSpace(), m => m.ProvinciaName.Contains(input.Filter))
                    .Where(m => m.PaisId == input.PaisId);
                var count = await query.CountAsync();
                var selectedElements = await query.OrderBy(i => i.ProvinciaName).PageBy(input).ToListAsync();

                return new PagedResultDto<ProvinciaDto>(count, ObjectMapper.Map<List<ProvinciaDto>>(selectedElements));

            }
        }

        /// <summary>
        /// Anonymous dropdown of the active provincias of one pais, ordered by name and wrapped in
        /// a ListResultDto.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<ListResultDto<ProvinciaDto>> GetProvinciasForSelect(long paisId)
        {
            var provincias = await _provinciaRepository.GetAll().Where(m => m.PaisId == paisId && m.IsActive).OrderBy(m => m.ProvinciaName).ToListAsync();
            return new ListResultDto<ProvinciaDto>(ObjectMapper.Map<ProvinciaDto[]>(provincias));
        }

        /// <summary>
        /// Clears IsDeleted on a provincia found with the soft-delete filter disabled.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task RecoverProvincia(EntityDto<long> input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var provincia = await _provinciaRepository.FirstOrDefaultAsync(input.Id);
                provincia.IsDeleted = false;
            }
        }

        #endregion

        #region Sucursal CRUD

        /// <summary>
        /// Upsert for sucursales under the session tenant: Id below 1 inserts, any other Id loads
        /// and overwrites.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<SucursalDto> CreateOrUpdateSucursal(SucursalEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                Sucursal sucursal;

                if (input.Id < 1)
                {
                    sucursal = ObjectMapper.Map<Sucursal>(input);
                    await _sucursalRepository.InsertAsync(sucursal);
                }
                else
                {
                    sucursal = await _sucursalRepository.GetAsync(input.Id);
                    ObjectMapper.Map(input, sucursal);
                }

                // Saving before mapping gives a new sucursal its key, so the returned DTO can be
                // used for follow-up calls such as SetSucursalAsHeadquarter.
                await CurrentUnitOfWork.SaveChangesAsync();
                return ObjectMapper.Map<SucursalDto>(sucursal);
            }
        }

        /// <summary>
        /// Deletes by Id through the repository, relying on ambient tenant filters to scope the
        /// lookup.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task DeleteSucursal(EntityDto input)
        {
            var sucursal = await _sucursalRepository.GetAsync(input.Id);
            await _sucursalRepository.DeleteAsync(sucursal);
        }
        
        /// <summary>
        /// Anonymous cascade step: active cities of one state, ordered by name.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<ListResultDto<CityDto>> GetCities(long stateId)
        {
            return new ListResultDto<CityDto>(
                ObjectMapper.Map<CityDto[]>(
                    await _cityRepository.GetAll().Where(m => m.StateId == stateId && m.IsActive)
                    .OrderBy(c => c.Name).ToListAsync()
                    ));
        }

        /// <summary>
        /// Anonymous country dropdown of active rows; the optional filter matches a substring of
        /// either the name or the code.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<CountryDto[]> GetCountriesForSelect(string filter)
        {
            var query = _countryRepository.GetAll().Where(m => m.IsActive)
                .WhereIf(!filter.IsWhiteSpace(),
                    m => m.Name.Contains(filter) || m.Code.Contains(filter));
            var selectedElements = await query.OrderBy(i => i.Name).ToArrayAsync();
            return ObjectMapper.Map<CountryDto[]>(selectedElements);
        }

        /// <summary>
        /// Anonymous cascade step between countries and cities: active states of one country,
        /// ordered by name.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<ListResultDto<StateDto>> GetStates(long countryId)
        {
            return new ListResultDto<StateDto>(
                ObjectMapper.Map<StateDto[]>(
                    await _stateRepository.GetAll().Where(m => m.CountryId == countryId && m.IsActive)
                    .OrderBy(s => s.Name).ToListAsync()
                    ));
        }

        /// <summary>
        /// Active sucursales of one empresa; no ordering is applied, so the rows come back in
        /// whatever order the query yields.
        /// </summary>
        [AbpAllowAnonymous]
        [HttpGet]
        public async Task<SucursalDto[]> GetSucursalesForSelect(long empresaId)
        {
            var query = _sucursalRepository.GetAll().Where(i => i.EmpresaId == empresaId && i.IsActive);
            var selectedElements = await query.ToArrayAsync();
            return ObjectMapper.Map<SucursalDto[]>(selectedElements);
        }

        /// <summary>
        /// Paged sucursal list whose tenant comes from GetAuthTenantId for the requested
        /// BranchOfficeId, rather than directly from the session as in the other lists.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task<PagedResultDto<SucursalDto>> GetSucursalesForUIList(SucursalListInput input)
        {
            // The awaited tenant Id is resolved before the tenant scope opens, so every query
            // inside runs under that tenant.
            using (CurrentUnitOfWork.SetTenantId(await GetAuthTenantId(input.BranchOfficeId)))
            {
                var query = _sucursalRepository.GetAll()
                    .WhereIf(!input.Filter.IsWhiteSpace(),
                        m => m.BranchOfficeName.Contains(input.Filter)
                    || m.BranchOfficeCode.Contains(input.Filter));
                // Count precedes paging so TotalCount covers all sucursales matching the optional
                // name or code filter.
                var count = await query.CountAsync();
                var selectedElements = await query.OrderBy(i => i.CreationTime).PageBy(input).ToListAsync();
                return new PagedResultDto<SucursalDto>(count, ObjectMapper.Map<SucursalDto[]>(selectedElements));
            }
        }

        /// <summary>
        /// Builds the edit view of a sucursal; when a country is set it also pre-loads the selected
        /// country, state, that state's active cities and the descriptive entry for the country's
        /// flag code, so the form can show its cascading selects already filled.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpGet]
        public async Task<SucursalEditDto> GetSucursalForEdit(EntityDto input)
        {
            var sucursal = await _sucursalRepository.GetAsync(input.Id);
            var sucursalDto = ObjectMapper.Map<SucursalEditDto>(sucursal);
            // A CountryId of 0 or below skips all the location lookups, and the DTO keeps only
            // what the plain mapping produced.
            if (sucursal.CountryId > 0)
            {
                // StateId and CountryId are cast to long to match the repository key type.
                var state = await _stateRepository.GetAsync((long)sucursal.StateId);
                var country = await _countryRepository.GetAsync((long)sucursal.CountryId);

                sucursalDto.CountryId = sucursal.CountryId;
                sucursalDto.StateId = sucursal.StateId;
                sucursalDto.CityId = sucursal.CityId;

                var countriesDto = ObjectMapper.Map<CountryDto[]>(new Country[] { country });
                var statesDto = ObjectMapper.Map<StateDto[]>(new State[] { state });
                // Cities are those of the stored state, giving the city select its full option
                // list and not just the chosen city.
                var citiesDto = ObjectMapper.Map<CityDto[]>(await _cityRepository.GetAll().Where(m => m.StateId == sucursal.StateId && m.IsActive).ToArrayAsync());
                // The flag entry is found by matching the country's FlagCode against descriptive
                // codes inside the "TIPO_BANDERA" partition.
                var countryCodeDtoArray = await _descriptiveRepository
                    .GetAll().Where(m => m.Code == country.FlagCode && m.PartitionKey == "TIPO_BANDERA").ToArrayAsync();
                // Only the first matching descriptive is used.
                var countryCodeDto = ObjectMapper.Map<DescriptiveDto[]>(countryCodeDtoArray)[0];

                sucursalDto.Country = countriesDto[0];
                sucursalDto.State = statesDto[0];
                sucursalDto.Cities = citiesDto;
                // The chained assignment gives PhoneCountryCode and Countries the same descriptive
                // DTO.
                sucursalDto.PhoneCountryCode = sucursalDto.Countries = countryCodeDto;
            }

            return sucursalDto;
        }

        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task RecoverDeletedSucursal(EntityDto input)
        {
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.SoftDelete))
            {
                var sucursal = await _sucursalRepository.FirstOrDefaultAsync(input.Id);
                sucursal.IsDeleted = false;
            }
        }

        /// <summary>
        /// Makes one sucursal the headquarter of its empresa and clears the flag on every other
        /// sucursal of that empresa, so afterwards at most one row visible under the session tenant
        /// carries it.
        /// </summary>
        [AbpAuthorize("Commons.Parametrization")]
        [HttpPost]
        public async Task SetSucursalAsHeadquarter(EntityDto input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.TenantId))
            {
                // The target is loaded first because its EmpresaId decides which siblings are
                // reset.
                var sucursal = await _sucursalRepository.GetAsync(input.Id);
                sucursal.IsHeadquarter = true;
                await _sucursalRepository.UpdateAsync(sucursal);
                // Excluding the target's own Id keeps the flag just set from being cleared again
                // in the loop.
                var query = _sucursalRepository.GetAll()
                        .Where(m => m.EmpresaId == sucursal.EmpresaId)
                        .Where(m => m.Id != sucursal.Id);
                // ToArray runs the query once and materializes the siblings before any of them are
                // updated.
                foreach (var sucursalItem in query.ToArray())
                {
                    sucursalItem.IsHeadquarter = false;
                    await _sucursalRepository.UpdateAsync(sucursalItem);
                }
            }
        }

        #endregion
    }
}
