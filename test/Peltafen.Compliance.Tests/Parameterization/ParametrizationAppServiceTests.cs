/*
 * Exercises IParametrizationAppService as the host admin: geography (countries, states, cities),
 * currencies, IVA conditions, and regulation types with their parameters. The constructor empties
 * the ALLICE caches so that lookups in one test are not answered by entries from another. Most
 * checks read back through the service's own filters. The last test gives tenant 1 a database of
 * its own and checks that the host-data synchronization overwrites that database's geo rows with
 * the host's rows under the same ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Parameterization;
using Peltafen.Compliance.Parameterization.Dto;
using Peltafen.Compliance.Parameterization.Dto.Geo;
using Peltafen.Compliance.Parameterization.Geo;
using Xunit;

namespace Peltafen.Compliance.Tests.Parameterization
{
    public class ParametrizationAppServiceTests : ComplianceTestBase
    {
        private readonly IParametrizationAppService _service;

        public ParametrizationAppServiceTests()
        {
            LoginAsHostAdmin();
            _service = Resolve<IParametrizationAppService>();
            // Done before every test because these lists outlive a single test instance.
            ALLICE.CurrencyCache = new List<Currency>();
            ALLICE.IvaConditionCache = new List<IvaCondition>();
            ALLICE.RegulationParametersCache = new List<RegulationParameter>();
            ALLICE.RegulationTypesCache = new List<RegulationType>();
        }

        [Fact]
        public async Task Countries_states_and_cities_are_created_filtered_found_by_zip_and_deleted()
        {
            await _service.CreateCountry(new CreateCountryInput { Code = "AR", Name = "Argentina", SubCode = "ARG", IvaRegion = 1 });
            // The test relies on the filter "País" matching the one country just created.
            var country = Assert.Single(_service.GetCountries(new FilterInput { Filter = "País" }).Items);
            // The update omits IvaRegion; the assertion below still expects IvaCondition to read
            // true.
            await _service.UpdateCountry(new UpdateCountryInput { Id = country.Id, Code = "AR", Name = "Argentina", SubCode = "RA" });
            await _service.CreateState(new CreateStateInput { Name = "Salta", Code = "A", CountryID = country.Id });
            var state = Assert.Single(_service.GetStates(new FilterInput { Filter = "Provincia" }, country.Id).Items);
            await _service.CreateCity(new CreateCityInput { Code = "4400", Name = "Salta", AFIPcode = 70, StateID = state.Id });
            // This city points at a state id no test created, so only the Salta city belongs to
            // the state used below.
            await _service.CreateCity(new CreateCityInput { Code = "4600", Name = "Jujuy", StateID = state.Id + 1 });
            var city = _service.GetCityWithZip("4400");
            await _service.UpdateCity(new UpdateCityInput { Id = city.Id, Code = "4400", Name = "Salta", SubCode = "SA", StateID = state.Id });

            var updated = Assert.Single(_service.GetCountries(new FilterInput { Filter = "RA" }).Items);
            Assert.Equal(("RA", true), (updated.SubCode, updated.IvaCondition));
            Assert.Equal(country.Id, state.CountryId);
            // States are scoped to the country id passed in, so a different country returns none.
            Assert.Empty(_service.GetStates(new FilterInput { Filter = "Provincia" }, country.Id + 1).Items);
            // Worked case: the Salta city keeps AFIPcode 70 from its creation and gains SubCode
            // "SA" from the update.
            Assert.Equal(("SA", 70), _service.GetCities(new FilterInput { Filter = "Localidad" }, state.Id).Items.Select(c => (c.SubCode, c.AFIPcode)).Single());
            // A filter of "70" is expected to find the city by its AFIP code.
            Assert.Equal(city.Id, Assert.Single(_service.GetCities(new FilterInput { Filter = "70" }, state.Id).Items).Id);
            // "440" is only part of the 4400 code, yet it is expected to resolve to that city.
            Assert.Equal(state.Id, _service.GetCityWithZip("440").StateId);
            // The "AFIP::" prefix makes GetCity look a city up by AFIP code instead of by its
            // usual key.
            Assert.Equal("Salta", _service.GetCity("AFIP::70").Name);
            // GetCityWithZip throws synchronously; because the lambda throws before
            // Task.FromResult runs, ThrowsAsync still records the exception.
            Assert.Equal("Código postal incorrecto", (await Assert.ThrowsAsync<UserFriendlyException>(() => Task.FromResult(_service.GetCityWithZip("9999")))).Message);
            await _service.DeleteCountry(new EntityDto<long>(country.Id));
            // The deleted country no longer appears in the filtered list.
            Assert.Empty(_service.GetCountries(new FilterInput { Filter = "País" }).Items);
        }

        [Fact]
        public async Task A_currency_name_in_use_is_refused_on_create_and_on_update()
        {
            await _service.CreateCurrency(new CreateCurrencyInput { Code = "ARS", Name = "Peso", Symbol = "$", IsBase = true });
            var peso = Assert.Single(_service.GetCurrencies(new FilterInput { Filter = "Moneda" }).Items);
            await _service.CreateCurrency(new CreateCurrencyInput { Code = "USD", Name = "Dolar", Symbol = "U$S" });
            var dolar = UsingDbContext(c => c.Currencies.Single(x => x.Code == "USD"));

            // A new currency may not reuse an existing name, even with a different code.
            Assert.Equal("La moneda ya existe", (await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateCurrency(new CreateCurrencyInput { Code = "X", Name = "Peso" }))).Message);
            Assert.Equal("La moneda ya existe", (await Assert.ThrowsAsync<UserFriendlyException>(() => _service.UpdateCurrency(new UpdateCurrencyInput { Id = dolar.Id, Code = "USD", Name = "Peso" }))).Message);
            // The refused update left Dolar's name unchanged in the database.
            Assert.Equal("Dolar", UsingDbContext(c => c.Currencies.Single(x => x.Id == dolar.Id).Name));
            await _service.UpdateCurrency(new UpdateCurrencyInput { Id = peso.Id, Code = "ARS", Name = "Peso argentino", Symbol = "$" });
            // The update omits IsBase, and the base flag is expected to survive it.
            Assert.True(UsingDbContext(c => c.Currencies.Single(x => x.Id == peso.Id).IsBase));
        }

        [Fact]
        public async Task A_regulation_type_with_parameters_cannot_be_deleted_until_they_are()
        {
            // Seeded directly because the service offers no create call for IVA conditions.
            UsingDbContext(c => c.IvaConditions.Add(new IvaCondition { Code = "RI", Name = "Responsable inscripto", Symbol = "RI" }).Context.SaveChanges());
            await _service.CreateType(new ParameterCreatorInput { Name = "BCRA" });
            var typeId = UsingDbContext(c => c.RegulationTypes.Single().Id);
            await _service.CreateParameter(new ParameterCreatorInput { Name = "Tope", RegulationTypeId = typeId });
            var parameterId = UsingDbContext(c => c.RegulationParameters.Single().Id);

            // The filter "---" is expected to still return the seeded condition.
            Assert.Equal("RI", Assert.Single(_service.GetIvaCondition(new FilterInput { Filter = "---" }).Items).Code);
            // GetTypes and GetParameters return names, not ids.
            Assert.Equal(new[] { "BCRA" }, _service.GetTypes().Items);
            Assert.Equal(new[] { "Tope" }, _service.GetParameters("BCRA").Items);
            // Deleting a type that still has a parameter fails; the test accepts any exception
            // type.
            await Assert.ThrowsAnyAsync<System.Exception>(() => _service.DeleteType(new EntityDto<long>(typeId)));
            Assert.True(UsingDbContext(c => c.RegulationTypes.Any()));
            await _service.DeleteParameter(new EntityDto<long>(parameterId));
            // Once its parameter is gone, the same type can be deleted.
            await _service.DeleteType(new EntityDto<long>(typeId));
            Assert.False(UsingDbContext(c => c.RegulationTypes.Any()));
        }

        [Fact]
        public async Task The_geo_synchronization_copies_the_host_rows_onto_the_database_a_tenant_was_given_with_the_same_ids()
        {
            // A separate database built for this test and dropped in the finally block even if an
            // assertion fails.
            var tenantDb = TestDatabase.Create();
            try
            {
                var (country, state, hidden) = UsingDbContext(c =>
                {
                    var chile = c.Countries.Add(new Country { Code = "CL", Name = "Chile" }).Entity;
                    c.SaveChanges();
                    var santiago = c.States.Add(new State { CountryId = chile.Id, Name = "Santiago" }).Entity;
                    var valparaiso = c.States.Add(new State { CountryId = chile.Id, Name = "Valparaiso" }).Entity;
                    c.SaveChanges();
                    // The ids of these host rows are reused below for the tenant rows that should
                    // be overwritten.
                    return (chile.Id, santiago.Id, valparaiso.Id);
                });
                var edit = await Resolve<ITenantAppService>().GetTenantForEdit(new EntityDto(1));
                edit.ConnectionString = tenantDb;
                // Giving tenant 1 this connection string is what makes its database a target of
                // the synchronization.
                await Resolve<ITenantAppService>().UpdateTenant(edit);
                TestDatabase.UsingDbContext(tenantDb, c =>
                {
                    // Stale copies under the host ids, with different names, so the overwrite can
                    // be seen.
                    c.Countries.Add(new Country { Id = country, TenantId = 1, Name = "Chile (old)" });
                    c.States.Add(new State { Id = state, TenantId = 1, CountryId = country, Name = "Santiago (old)" });
                    // Without a tenant id: hidden from the tenant by its filter.
                    c.States.Add(new State { Id = hidden, CountryId = country, Name = "Valparaiso (old)" });
                    return c.SaveChanges();
                });
                // Done before the synchronization runs, so that it finds the unit-of-work manager
                // registered in this test's container.
                StaticContainer.Forward<IUnitOfWorkManager>(LocalIocManager);

                // Exactly one synchronization service must be registered.
                await Assert.Single(LocalIocManager.ResolveAll<IHostDataSyncronizationService>()).SyncronizeAcrossDatabasesAsync();

                Assert.Equal(("Chile", "Santiago", "Valparaiso"), TestDatabase.UsingDbContext(tenantDb, c =>
                    (c.Countries.Single(x => x.Id == country).Name, c.States.Single(x => x.Id == state).Name, c.States.IgnoreQueryFilters().Single(x => x.Id == hidden).Name)));
                // The overwrite keeps TenantId 1 on the rows that had it.
                Assert.Equal(new int?[] { 1, 1 }, TestDatabase.UsingDbContext(tenantDb, c =>
                    new[] { c.Countries.Single(x => x.Id == country).TenantId, c.States.Single(x => x.Id == state).TenantId }));
            }
            finally
            {
                TestDatabase.Drop(tenantDb);
            }
        }
    }
}
