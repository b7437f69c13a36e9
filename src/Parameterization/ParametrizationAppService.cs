/*
 * Creates, updates, deletes and lists reference data: countries, states, cities, currencies, IVA
 * conditions, regulation parameters and regulation types, each through its own repository passed
 * to the constructor. The list methods read rows from GetCountryList, GetStateTable or
 * GetCityTable, or from the ALLICE caches. Each cache is loaded from its repository only while it
 * is empty, and the currency cache is shared by the currency list, create and update methods. Each
 * list method that takes a FilterInput treats one literal value as "no filter" and clears
 * input.Filter for it; any other value is matched as a substring against several fields. Every
 * create, update and delete method requires the Pages.Administration.Parametrization permission.
 * The create and update methods raise a UserFriendlyException when the repository returns null.
 */
#region

using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Parameterization.Dto;
using Peltafen.Compliance.Parameterization.Dto.Geo;
using Peltafen.Compliance.Parameterization.Geo;

#endregion

namespace Peltafen.Compliance.Parameterization
{
    public partial class ParametrizationAppService : ComplianceAppServiceBase, IParametrizationAppService
    {
        /// <summary>
        /// Stores the seven repositories. Every read and write below goes through one of them or
        /// through the caches they fill.
        /// </summary>
        public ParametrizationAppService(
            IRepository<Country, long> countryRepository,
            IRepository<State, long> stateRepository,
            IRepository<City, long> cityRepository,
            IRepository<Currency, long> currencyRepository,
            IRepository<IvaCondition, long> ivaRepository,
            IRepository<RegulationParameter, long> regulationParameterRepository,
            IRepository<RegulationType, long> regulationTypeRepository
        )
        {
            _countryRepository = countryRepository;
            _stateRepository = stateRepository;
            _cityRepository = cityRepository;
            _currencyRepository = currencyRepository;
            _ivaRepository = ivaRepository;
            _regulationParameterRepository = regulationParameterRepository;
            _regulationTypeRepository = regulationTypeRepository;
        }

        //----------------- GEO -----------------
        /// <summary>
        ///     COUNTRIES
        /// </summary>
        public ListResultDto<CountryDto> GetCountries(FilterInput input)
        {
            var items = GetCountryList();
            // An empty source list returns an empty result at once, before the filter value is
            // checked.
            if (items.Count == 0) return new ListResultDto<CountryDto>();

            var names = new List<string>
            {
                "CH"
            };
            // "País" is the no-filter sentinel, so every country is mapped. Any other value, an
            // empty string included, goes through the substring filter below.
            if (input.Filter != "País")
            {
                // Contains is case-sensitive ordinal matching, and a null Filter throws here, so
                // callers must send either the sentinel or a non-null string; a null field does not
                // match. The names check does not depend on the item, so a match there keeps every
                // country.
                items = items
                        .Where(i => i.Name?.Contains(input.Filter) == true ||
                                    i.Code?.Contains(input.Filter) == true ||
                                    i.SubCode?.Contains(input.Filter) == true ||
                                    names.Exists(x => x.Contains(input.Filter))
                        )
                        .ToList()
                    ;
            }
            else
            {
                // This clears the sentinel on the caller's own input object. The result does not
                // depend on it, because every item is kept.
                input.Filter = null;
            }

            return new ListResultDto<CountryDto>(items.Select(CountryDto.MapCountry).ToList());
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateCountry(CreateCountryInput input)
        {
            // IvaCondition is derived and not taken from the input. For example, IvaRegion 1 gives
            // true, and IvaRegion 0 or 2 gives false.
            bool sIVACondition = false;
            if (input.IvaRegion == 1)
            {
                sIVACondition = true;
            }

            var newCountry = new Country
                             {
                                 Code = input.Code, Name = input.Name, SubCode = input.SubCode, IsInternational = input.IsInternational,
                                 IvaRegion = input.IvaRegion, Region = input.Region, IvaCondition = sIVACondition
                             };

            // The inserted entity is checked for null; any failure inside InsertAsync itself
            // propagates unchanged.
            var country = await _countryRepository.InsertAsync(newCountry);
            if (country == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateCountry(UpdateCountryInput input)
        {
            // Only Code, Name and SubCode change; the other columns keep the stored row's values.
            var country
                = await _countryRepository
                      .UpdateAsync(input.Id.Value, c => { c.Code = input.Code; c.Name = input.Name; c.SubCode = input.SubCode; return Task.CompletedTask; });
            if (country == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteCountry(EntityDto<long> input)
        {
            // Deletes by id only; there is no existence check here.
            await _countryRepository.DeleteAsync(input.Id);
        }

        /// <summary>
        ///     STATES
        /// </summary>
        public async Task<ListResultDto<string>> GetArgentinianStates()
        {
            // With ignoreCase false the ternary picks CurrentCulture, a case-sensitive
            // comparer; keys differing only in case would count as distinct.
            var ignoreCase = false;
            var comparer = ignoreCase
                               ? StringComparer.OrdinalIgnoreCase
                               : StringComparer.CurrentCulture;
            // Add throws on a duplicate key, so every key listed below has to be distinct under
            // the chosen comparer.
            var dictionary = new Dictionary<string, string>(comparer);
            dictionary.Add("CABA", "CABA");
            dictionary.Add("Provincia de Buenos Aires", "DESCONOCIDO");
            dictionary.Add("Catamarca", "CATAMARCA");
            dictionary.Add("Córdoba", "CORDOBA");
            dictionary.Add("Corrientes", "CORRIENTES");
            dictionary.Add("Chaco", "CHACO");
            dictionary.Add("Entre Ríos", "ENTRE RIOS");
            dictionary.Add("Formosa", "FORMOSA");
            dictionary.Add("Jujuy", "JUJUY");
            dictionary.Add("La Pampa", "LA PAMPA");
            dictionary.Add("La Rioja", "LA RIOJA");
            dictionary.Add("Mendoza", "MENDOZA");
            dictionary.Add("Misiones", "MISIONES");
            dictionary.Add("Neuquén", "NEUQUEN");
            dictionary.Add("Río Negro", "RIO NEGRO");
            dictionary.Add("Salta", "SALTA");
            dictionary.Add("San Juan", "SAN JUAN");
            dictionary.Add("San Luis", "SAN LUIS");
            dictionary.Add("Santa Cruz", "SANTA CRUZ");
            dictionary.Add("Santa Fe", "SANTA FE");
            dictionary.Add("Santiago del Estero", "SANTIAGO DEL ESTERO");
            dictionary.Add("Tierra del Fuego", "TIERRA DEL FUEGO");
            dictionary.Add("Tucumán", "TUCUMAN");
            // The values are returned, not the keys, and are sorted by key with the default
            // culture-aware comparison. For example, "Córdoba" sorts between "Chaco" and
            // "Corrientes" rather than after "Tucumán". The "Provincia de Buenos Aires" key
            // returns its stored value, which is not an uppercase form of the key.
            return new ListResultDto<string>(dictionary.OrderBy(x => x.Key).Select(x => x.Value).ToList());
        }

        public ListResultDto<StateDto> GetStates(FilterInput input, long CountryId)
        {
            // Rows are narrowed to the requested country before the empty check, so an unknown
            // CountryId returns an empty result.
            var items = GetStateTable().Where(i => i.CountryId == CountryId).ToList();
            if (items.Count == 0) return new ListResultDto<StateDto>();

            // "Provincia" is the no-filter sentinel; the other rules match GetCountries, and only
            // the states of CountryId are listed.
            if (input.Filter != "Provincia")
            {
                // Every field is matched with Contains; a null field does not match.
                items = items.Where(i => i.BankName?.Contains(input.Filter) == true ||
                                         i.AFIP?.Contains(input.Filter) == true ||
                                         i.NACIONState?.Contains(input.Filter) == true ||
                                         i.BASEState?.Contains(input.Filter) == true ||
                                         i.IVA?.Contains(input.Filter) == true)
                    .ToList();
            }
            else
            {
                // Clears the sentinel on the caller's input object; every state of the country is
                // returned.
                input.Filter = null;
            }

            return new ListResultDto<StateDto>(items.Select(StateDto.MapState).ToList());
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateState(CreateStateInput input)
        {
            // CountryID from the input becomes the state's CountryId foreign key.
            var newState = new State {Name = input.Name, Code = input.Code, SubCode = input.SubCode, CountryId = input.CountryID};

            var state = await _stateRepository.InsertAsync(newState);
            if (state == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateState(UpdateStateInput input)
        {
            var state
                = await _stateRepository
                      .UpdateAsync(input.Id.Value, s =>
                                   {s.Name = input.Name; s.Code = input.Code; s.SubCode = input.SubCode; s.CountryId = input.CountryID; return Task.CompletedTask;});
            if (state == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteState(EntityDto<long> input)
        {
            await _stateRepository.DeleteAsync(input.Id);
        }

        /// <summary>
        ///     CITIES
        /// </summary>
        public ListResultDto<CityDto> GetCities(FilterInput input, long stateID)
        {
            // Narrowed to the cities of stateID first, so an unknown id returns an empty result.
            var items = GetCityTable().Where(i => i.StateId == stateID).ToList();
            if (items.Count == 0) return new ListResultDto<CityDto>();

            // "Localidad" is the no-filter sentinel; only the cities of stateID are listed.
            if (input.Filter != "Localidad")
            {
                // The numeric-looking fields are turned into text with ToString and then matched
                // as substrings. For example, an AFIPcode of 3120 matches the filter "12". A null
                // Filter makes Contains throw here too.
                items = items
                        .Where(i => i.BankName?.Contains(input.Filter) == true ||
                                    i.AFIPLongiude.ToString().Contains(input.Filter) ||
                                    i.AFIPcode.ToString().Contains(input.Filter) ||
                                    i.AFIPManagement.ToString().Contains(input.Filter)
                        )
                        .ToList()
                    ;
            }
            else
            {
                // Clears the "Localidad" sentinel on the caller's input; every city of the state
                // is kept.
                input.Filter = null;
            }

            return new ListResultDto<CityDto>(items.Select(CityDto.MapCity).ToList());
        }

        public CityDto GetCityWithZip(string input)
        {
            // The input is matched as a substring of Code, and the first match in table order
            // wins. For example, "12" would match a Code of "1234" or "5120". Code is read without
            // a null check, so each row needs a non-null Code.
            var city = GetCityTable()
                      .Where(i =>
                                 i.Code.Contains(input)
                      )
                      .FirstOrDefault();

            if (city == null)
            {
                // No city whose Code contains the input gives a user-facing error instead of a
                // null.
                throw new UserFriendlyException("Código postal incorrecto");
            }

            return CityDto.MapCity(city);
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateCity(CreateCityInput input)
        {
            // Every location field is copied from the input, and StateID links the city to its
            // state.
            var newCity = new City
                          {
                              Code = input.Code, Name = input.Name, SubCode = input.SubCode,
                              AFIPcode = input.AFIPcode, AFIPManagement = input.AFIPManagement, AFIPLatitude = input.AFIPLatitude,
                              AFIPLongiude = input.AFIPLongiude, AFIPProvince = input.AFIPProvince, AFIPState = input.AFIPState, StateId = input.StateID
                          };

            // Insert result checked for null like the other create methods.
            var city = await _cityRepository.InsertAsync(newCity);
            if (city == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateCity(UpdateCityInput input)
        {
            // Only the listed fields are set; AFIPcode, AFIPManagement, AFIPProvince and AFIPState
            // keep the stored row's values.
            var city
                = await _cityRepository
                      .UpdateAsync(input.Id.Value, c =>
                                   {
                                       c.Code = input.Code; c.Name = input.Name; c.SubCode = input.SubCode;
                                       c.AFIPLatitude = input.AFIPLatitude; c.AFIPLongiude = input.AFIPLongiude; c.StateId = input.StateID;
                                       return Task.CompletedTask;
                                   });
            if (city == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteCity(EntityDto<long> input)
        {
            // Deletes by id without loading the row first.
            await _cityRepository.DeleteAsync(input.Id);
        }

        public GeoCity GetCity(string filter)
        {
            // The filter must contain "::", and the part after the first separator is the AFIP
            // code. For example, "X::3120" gives "3120", and a filter without "::" throws an index
            // error.
            var CityCode = filter.Split("::")[1];
            // AFIPcode is compared as exact text, not as a substring. First throws when no city
            // matches, and only Name and AFIPcode are copied into the GeoCity.
            return GetCityTable().Where(c => c.AFIPcode.ToString() == CityCode).Select(c => new GeoCity {Name = c.Name, AFIPcode = c.AFIPcode}).First();
        }

        //----------------- CURRENCY -----------------
        public ListResultDto<CurrencyDto> GetCurrencies(FilterInput input)
        {
            // The currency cache is loaded from the table only while it is empty. None of this
            // class's create, update or delete methods refresh it.
            if (ALLICE.CurrencyCache.Count == 0)
            {
                ALLICE.CurrencyCache = _currencyRepository.GetAllList().ToList();
            }

            // items starts as the cache list itself. The filter below builds a new list, so the
            // cache is never altered here.
            var items = ALLICE.CurrencyCache;
            if (items.Count == 0) return new ListResultDto<CurrencyDto>();

            // "Moneda" is the no-filter sentinel; any other value filters on Name, Code and
            // Symbol.
            if (input.Filter != "Moneda")
            {
                items = items
                        .Where(i => i.Name?.Contains(input.Filter) == true ||
                                    i.Code?.Contains(input.Filter) == true ||
                                    i.Symbol?.Contains(input.Filter) == true
                        )
                        .ToList()
                    ;
            }
            else
            {
                input.Filter = null;
            }

            return new ListResultDto<CurrencyDto>(items.Select(CurrencyDto.MapCurrency).ToList());
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateCurrency(CreateCurrencyInput input)
        {
            // IsBase is set only on create; UpdateCurrency does not change it.
            var newCurrency = new Currency {Code = input.Code, Name = input.Name, Symbol = input.Symbol, IsBase = input.IsBase};

            if (ALLICE.CurrencyCache.Count == 0)
            {
                ALLICE.CurrencyCache = _currencyRepository.GetAllList().ToList();
            }

            // The duplicate check uses an ordinal, case-sensitive Name comparison against the
            // cached rows only. For example, "Euro" and "euro" count as different currencies.
            var sameexists = ALLICE.CurrencyCache.FirstOrDefault(x => x.Name.Equals(newCurrency.Name));
            if (sameexists != null)
            {
                throw new UserFriendlyException("La moneda ya existe");
            }

            // Reached only when no cached currency already has this name.
            var currency = await _currencyRepository.InsertAsync(newCurrency);
            if (currency == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateCurrency(UpdateCurrencyInput input)
        {
            // The changes are applied to the loaded entity before the duplicate check below runs.
            var currency
                = await _currencyRepository.UpdateAsync(input.Id.Value, c => { c.Name = input.Name; c.Code = input.Code; c.Symbol = input.Symbol; return Task.CompletedTask; });
            if (ALLICE.CurrencyCache.Count == 0)
            {
                ALLICE.CurrencyCache = _currencyRepository.GetAllList().ToList();
            }

            // A cache that is still empty after loading is reported as a generic error.
            if (ALLICE.CurrencyCache.Count == 0)
            {
                throw new UserFriendlyException("Error");
            }

            // The duplicate check skips the updated row's own Id. For example, renaming id 5 to a
            // name held by id 3 throws, while keeping id 5's current name does not.
            var sameexists = ALLICE.CurrencyCache.FirstOrDefault(x => x.Name.Equals(currency.Name) && x.Id != currency.Id);
            if (sameexists != null)
            {
                throw new UserFriendlyException("La moneda ya existe");
            }

            if (currency == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteCurrency(EntityDto<long> input)
        {
            // Deletes by id.
            await _currencyRepository.DeleteAsync(input.Id);
        }

        //----------------- IVA CONDITION -----------------
        public ListResultDto<IvaConditionDto> GetIvaCondition(FilterInput input)
        {
            // IVA conditions come from the cache, loaded from the table while it is empty.
            if (ALLICE.IvaConditionCache.Count == 0)
            {
                ALLICE.IvaConditionCache = _ivaRepository.GetAllList();
            }

            // ToList copies the cached list, so the filtering below works on a copy and never on
            // the cache.
            var items = ALLICE.IvaConditionCache.ToList();

            if (items.Count == 0) return new ListResultDto<IvaConditionDto>();

            // "---" is the no-filter sentinel for IVA conditions; any other value filters on Name,
            // Code and Symbol.
            if (input.Filter != "---")
            {
                items = items
                        .Where(i => i.Name?.Contains(input.Filter) == true ||
                                    i.Code?.Contains(input.Filter) == true ||
                                    i.Symbol?.Contains(input.Filter) == true
                        )
                        .ToList()
                    ;
            }
            else
            {
                input.Filter = null;
            }

            return new ListResultDto<IvaConditionDto>(items.Select(IvaConditionDto.MapIVACondition).ToList());
        }


        //----------------- REGULATION PARAMETER -----------------
        /// <summary>
        ///     DELETE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteParameter(EntityDto<long> input)
        {
            // Deletes a regulation parameter by id.
            await _regulationParameterRepository.DeleteAsync(input.Id);
        }

        /// <summary>
        ///     UPDATE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateParameter(UpdateParameterInput input)
        {
            // A new entity is passed instead of a loaded one. The object handed to UpdateAsync
            // carries only Id, Name and RegulationTypeId.
            var regulationParameter
                = await _regulationParameterRepository
                      .UpdateAsync(new RegulationParameter {Id = input.Id.Value, Name = input.Name, RegulationTypeId = input.RegulationTypeId});
            if (regulationParameter == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        /// <summary>
        ///     CREATE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateParameter(ParameterCreatorInput input)
        {
            // RegulationTypeId links the new parameter to its type.
            var newParameter = new RegulationParameter {Name = input.Name, RegulationTypeId = input.RegulationTypeId};

            var regulationParameter = await _regulationParameterRepository.InsertAsync(newParameter);
            if (regulationParameter == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        /// <summary>
        ///     GET
        /// </summary>
        public ListResultDto<string> GetParameters(string parameterFilter)
        {
            var response = new List<string>();
            if (ALLICE.RegulationParametersCache.Count == 0)
            {
                // The cache is loaded with RegulationType included, because the filter below reads
                // RegulationType.Name on every cached row.
                ALLICE.RegulationParametersCache = _regulationParameterRepository.GetAllIncluding(p => p.RegulationType).ToList();
            }

            // Only parameters whose type name equals parameterFilter exactly (ordinal,
            // case-sensitive) are kept. No match gives an empty list.
            var regulationParameters = ALLICE.RegulationParametersCache.Where(x => x.RegulationType.Name == parameterFilter).ToList();
            if (regulationParameters == null)
            {
                return new ListResultDto<string>(response);
            }

            // Only the names are returned, in cache order.
            response = regulationParameters.Select(p => p.Name).ToList();
            return new ListResultDto<string>(response);
        }

        //----------------- REGULATION TYPE -----------------
        /// <summary>
        ///     DELETE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task DeleteType(EntityDto<long> input)
        {
            try
            {
                await _regulationTypeRepository.DeleteAsync(input.Id);
                // Saving inside the try makes the delete reach the database here, so a constraint
                // failure is caught by this handler.
                await CurrentUnitOfWork.SaveChangesAsync();
            }
            catch (Exception e)
            {
                // A failure whose inner exception message contains "REFERENCE" becomes a
                // user-facing message. Any other exception is rethrown with its original stack
                // trace.
                if (e.InnerException != null && e.InnerException.Message.Contains("REFERENCE"))
                {
                    throw new UserFriendlyException("Existen parámetros vinculados al Tipo");
                }

                throw;
            }
        }

        /// <summary>
        ///     UPDATE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task UpdateType(UpdateParameterTypeInput input)
        {
            // Like UpdateParameter, this sends a new entity carrying only Id and Name rather than
            // a loaded row.
            var regulationType = await _regulationTypeRepository.UpdateAsync(new RegulationType {Id = input.Id.Value, Name = input.Name});
            if (regulationType == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        /// <summary>
        ///     CREATE
        /// </summary>
        [AbpAuthorize("Pages.Administration.Parametrization")]
        public async Task CreateType(ParameterCreatorInput input)
        {
            // A type is created with only a Name.
            var newType = new RegulationType {Name = input.Name};

            var regulationType = await _regulationTypeRepository.InsertAsync(newType);
            if (regulationType == null)
            {
                throw new UserFriendlyException("Error");
            }
        }

        /// <summary>
        ///     GET
        /// </summary>
        public ListResultDto<string> GetTypes()
        {
            var response = new List<string>();
            // Types are read from the cache, loaded from the table while it is empty, so a type
            // created or renamed here appears only once that cache is repopulated.
            if (ALLICE.RegulationTypesCache.Count == 0)
            {
                ALLICE.RegulationTypesCache = _regulationTypeRepository.GetAllList();
            }

            // The cached list is read directly.
            var regulationTypes = ALLICE.RegulationTypesCache;
            if (regulationTypes == null)
            {
                return new ListResultDto<string>(response);
            }

            // Type names are returned in cache order.
            response = regulationTypes.Select(p => p.Name).ToList();
            return new ListResultDto<string>(response);
        }
    }
}
