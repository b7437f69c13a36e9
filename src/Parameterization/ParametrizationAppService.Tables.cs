/*
 * Holds repositories for the country, state, city, currency, IvaCondition and regulation tables.
 * It also reads the whole country, state and city tables as lists.
 */
using System.Collections.Generic;
using Abp.Domain.Repositories;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Parameterization
{
    public partial class ParametrizationAppService
    {
        private readonly IRepository<Country, long> _countryRepository;
        private readonly IRepository<State, long> _stateRepository;
        private readonly IRepository<City, long> _cityRepository;
        private readonly IRepository<Currency, long> _currencyRepository;
        private readonly IRepository<IvaCondition, long> _ivaRepository;
        private readonly IRepository<RegulationParameter, long> _regulationParameterRepository;
        private readonly IRepository<RegulationType, long> _regulationTypeRepository;

        private List<Country> GetCountryList()
        {
            // Loads every row in one query, with no paging, so the list grows with the table; the
            // state and city readers below do the same.
            return _countryRepository.GetAllList();
        }

        private List<State> GetStateTable()
        {
            return _stateRepository.GetAllList();
        }

        private List<City> GetCityTable()
        {
            return _cityRepository.GetAllList();
        }
    }
}
