/*
 * Contract of the application service that maintains the geographic, currency, IVA condition and
 * regulation parameter lists. List reads are synchronous and take a FilterInput. Writes return a
 * Task, and deletes take only the row's id wrapped in an EntityDto<long>. The geographic lists
 * nest: states are read per country id and cities per state id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Parameterization.Dto;
using Peltafen.Compliance.Parameterization.Dto.Geo;

namespace Peltafen.Compliance.Parameterization
{
    public interface IParametrizationAppService : IApplicationService
    {
        ListResultDto<CountryDto> GetCountries(FilterInput input);

        Task CreateCountry(CreateCountryInput input);

        Task UpdateCountry(UpdateCountryInput input);

        Task DeleteCountry(EntityDto<long> input);

        Task<ListResultDto<string>> GetArgentinianStates();

        ListResultDto<StateDto> GetStates(FilterInput input, long CountryId);

        Task CreateState(CreateStateInput input);

        Task UpdateState(UpdateStateInput input);

        Task DeleteState(EntityDto<long> input);

        ListResultDto<CityDto> GetCities(FilterInput input, long stateID);

        CityDto GetCityWithZip(string input);

        Task CreateCity(CreateCityInput input);

        Task UpdateCity(UpdateCityInput input);

        Task DeleteCity(EntityDto<long> input);

        /// <summary>
        /// Unlike the other city reads, this returns a GeoCity rather than a DTO.
        /// </summary>
        GeoCity GetCity(string filter);

        ListResultDto<CurrencyDto> GetCurrencies(FilterInput input);

        Task CreateCurrency(CreateCurrencyInput input);

        Task UpdateCurrency(UpdateCurrencyInput input);

        Task DeleteCurrency(EntityDto<long> input);

        ListResultDto<IvaConditionDto> GetIvaCondition(FilterInput input);

        Task DeleteParameter(EntityDto<long> input);

        Task UpdateParameter(UpdateParameterInput input);

        Task CreateParameter(ParameterCreatorInput input);

        /// <summary>
        /// Parameters and types come back as plain strings, not DTOs.
        /// </summary>
        ListResultDto<string> GetParameters(string parameterFilter);

        Task DeleteType(EntityDto<long> input);

        Task UpdateType(UpdateParameterTypeInput input);

        /// <summary>
        /// Takes the same input type as CreateParameter.
        /// </summary>
        Task CreateType(ParameterCreatorInput input);

        ListResultDto<string> GetTypes();
    }
}
