/*
 * Application service contract for shared reference data: descriptive tables, companies,
 * countries, provinces and branch offices, plus country, state and city lookups. Each entity kind
 * follows one pattern of create-or-update, delete, recover, fetch-for-edit and list or select
 * calls. Company and branch calls take int ids through EntityDto, while country and province calls
 * take long ids through EntityDto<long>.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Parameterization.Dto.Geo;

namespace Peltafen.Compliance.Commons
{
    public interface ICommonsApplicationService : IApplicationService
    {
        Task<DescriptiveDto> CreateOrUpdateDescriptive(DescriptiveEditInput input);

        Task DeleteDescriptive(EntityDto input);

        Task<DescriptiveDto[]> GetDescriptivesForList(DescriptiveListInput input);

        Task<DescriptiveDto[]> GetDescriptivesForSelect(string partitionKey, string filter);

        Task<DescriptiveGroupDto[]> GetDescriptiveTables();

        Task RecoverDeletedDescriptive(EntityDto input);

        Task<EmpresaDto> CreateOrUpdateEmpresa(EmpresaEditInput input);

        Task DeleteEmpresa(EntityDto input);

        Task<EmpresaDto> GetEmpresaForEdit(EntityDto input);

        Task<EmpresaDto[]> GetEmpresasForSelect();

        Task<PagedResultDto<EmpresaDto>> GetEmpresasForUIList(EmpresaListInput input);

        /// <summary>
        /// Paired with DeleteEmpresa. Empresa is a soft-deletable full-audited entity, so a deleted
        /// company can be brought back.
        /// </summary>
        Task RecoverDeletedEmpresa(EntityDto input);

        Task CreateOrUpdatePais(PaisEditInput input);

        Task DeletePais(EntityDto<long> input);

        Task<PaisEditInput> GetPaisForEdit(EntityDto<long> input);

        Task<PagedResultDto<PaisDto>> GetPaisesForList(NamePagedSortedAndFilteredWithShowDeletedItemsInputDto input);

        Task<PaisDto[]> GetPaisesForSelect();

        Task RecoverPais(EntityDto<long> input);

        Task CreateOrUpdateProvincia(ProvinciaEditInput input);

        Task DeleteProvincia(EntityDto<long> input);

        Task<ProvinciaEditInput> GetProvinciaForEdit(EntityDto<long> input);

        Task<PagedResultDto<ProvinciaDto>> GetProvinciasForList(ProvinciaListInput input);

        /// <summary>
        /// Returns provinces filtered by their country id, matching Provincia.PaisId.
        /// </summary>
        Task<ListResultDto<ProvinciaDto>> GetProvinciasForSelect(long paisId);

        Task RecoverProvincia(EntityDto<long> input);

        Task<SucursalDto> CreateOrUpdateSucursal(SucursalEditInput input);

        Task DeleteSucursal(EntityDto input);

        /// <summary>
        /// GetCountriesForSelect, GetStates and GetCities form a chain: a country id gives its
        /// states, and a state id gives its cities.
        /// </summary>
        Task<ListResultDto<CityDto>> GetCities(long stateId);

        Task<CountryDto[]> GetCountriesForSelect(string filter);

        Task<ListResultDto<StateDto>> GetStates(long countryId);

        Task<SucursalDto[]> GetSucursalesForSelect(long empresaId);

        Task<PagedResultDto<SucursalDto>> GetSucursalesForUIList(SucursalListInput input);

        Task<SucursalEditDto> GetSucursalForEdit(EntityDto input);

        Task RecoverDeletedSucursal(EntityDto input);

        /// <summary>
        /// Headquarter status is set only here, since SucursalEditInput has no IsHeadquarter field.
        /// </summary>
        Task SetSucursalAsHeadquarter(EntityDto input);
    }
}
