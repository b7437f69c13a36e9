/*
 * Exercises the commons application service end to end against the test database: descriptive
 * tables, companies, countries and provinces, branches with their location, tenant-feature
 * navigation and numerators. Each test creates its own rows through the service and edits them. It
 * then checks edit views, select lists, paged lists, soft deletion and recovery. Two private
 * helpers build a descriptive row and a country, state and city chain, the chain being written
 * straight through the DbContext.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services.Dto;
using Abp.Configuration.Startup;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Descriptives;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Parameterization.Geo;
using Xunit;

namespace Peltafen.Compliance.Tests.Commons
{
    public class CommonsApplicationServiceTests : ComplianceTestBase
    {
        private readonly ICommonsApplicationService _service;

        public CommonsApplicationServiceTests()
        {
            _service = Resolve<ICommonsApplicationService>();
            // Hands this test instance's IoC manager to StaticContainer for
            // DescriptiveTablesProvider. Parallel runs are disabled for the assembly, so each new
            // instance replaces the previous one in turn.
            StaticContainer.Forward<DescriptiveTablesProvider>(LocalIocManager);
        }

        [Fact]
        public async Task Descriptives_are_listed_by_table_and_a_deleted_one_comes_back_when_recovered()
        {
            var bank = await Descriptive("Bank", "B1", "Banco Uno");
            await Descriptive("Country", "AR", "Argentina");
            // Passing the created row's Id makes this an update rather than a second insert. The
            // single-result check on "Bank" below relies on that and expects the name "Banco 1".
            await _service.CreateOrUpdateDescriptive(new DescriptiveEditInput { Id = bank.Id, PartitionKey = "Bank", Code = "B1", Name = "Banco 1", IsActive = true });

            // Bank comes before Country here in both creation order and alphabetical order, so
            // this assertion does not tell the two orderings apart.
            Assert.Equal(new[] { "Bank", "Country" }, (await _service.GetDescriptiveTables()).Select(g => g.Name));
            Assert.Equal("Banco 1", Assert.Single(await _service.GetDescriptivesForSelect("Bank", null)).Name);
            // EntityDto carries an int key here, so the descriptive Id is cast down.
            await _service.DeleteDescriptive(new EntityDto((int)bank.Id));
            // After deletion only AR is listed, so deleted rows are left out of
            // GetDescriptivesForList.
            Assert.Equal("AR", Assert.Single(await _service.GetDescriptivesForList(new DescriptiveListInput())).Code);
            await _service.RecoverDeletedDescriptive(new EntityDto((int)bank.Id));
            // After recovery B1 is expected ahead of AR, so the list is not ordered by code alone;
            // B1 was created first.
            Assert.Equal(new[] { "B1", "AR" }, (await _service.GetDescriptivesForList(new DescriptiveListInput())).Select(d => d.Code));
        }

        [Fact]
        public async Task Companies_are_edited_listed_by_filter_and_only_active_ones_offered()
        {
            // Acme is active. Beta leaves IsActive at its default and is expected to be missing
            // from the select list below.
            var acme = await _service.CreateOrUpdateEmpresa(new EmpresaEditInput { TradeName = "Acme", BussinesName = "Acme SA", TaxId = "30-1", IsActive = true });
            await _service.CreateOrUpdateEmpresa(new EmpresaEditInput { TradeName = "Beta", TaxId = "30-2" });
            // Reusing Acme's Id renames the same company instead of adding a third.
            await _service.CreateOrUpdateEmpresa(new EmpresaEditInput { Id = acme.Id, TradeName = "Acme II", TaxId = "30-1", IsActive = true });

            Assert.Equal("Acme II", (await _service.GetEmpresaForEdit(new EntityDto(acme.Id))).TradeName);
            // Only Acme is offered for selection, which shows the select list keeps only active
            // companies.
            Assert.Equal(acme.Id, Assert.Single(await _service.GetEmpresasForSelect()).Id);
            // The filter "30-" matches both tax ids and both companies are counted, so the UI list
            // includes Beta, which is missing from the select list.
            Assert.Equal(2, (await _service.GetEmpresasForUIList(new EmpresaListInput { Filter = "30-", MaxResultCount = 10 })).TotalCount);
            await _service.DeleteEmpresa(new EntityDto(acme.Id));
            // A deleted company disappears from the select list, and recovery below brings it
            // back.
            Assert.Empty(await _service.GetEmpresasForSelect());
            await _service.RecoverDeletedEmpresa(new EntityDto(acme.Id));
            Assert.Single(await _service.GetEmpresasForSelect());
        }

        [Fact]
        public async Task Provinces_are_listed_under_their_country_and_recovered_with_it()
        {
            await _service.CreateOrUpdatePais(new PaisEditInput { PaisName = "Argentina", IsActive = true });
            // The country is fetched back as the single select entry, and its Id scopes the
            // provinces.
            var pais = Assert.Single(await _service.GetPaisesForSelect());
            await _service.CreateOrUpdateProvincia(new ProvinciaEditInput { ProvinciaName = "Salta", PaisId = pais.Id, IsActive = true });
            var provincia = Assert.Single((await _service.GetProvinciasForSelect(pais.Id)).Items);
            // Reusing the province Id renames Salta to Jujuy in place.
            await _service.CreateOrUpdateProvincia(new ProvinciaEditInput { Id = provincia.Id, ProvinciaName = "Jujuy", PaisId = pais.Id, IsActive = true });

            Assert.Equal("Jujuy", (await _service.GetProvinciaForEdit(new EntityDto<long>(provincia.Id))).ProvinciaName);
            // PaisId one above the real country's Id names no country here, so the count is zero.
            // This checks that the province list is scoped to PaisId.
            Assert.Equal(0, (await _service.GetProvinciasForList(new ProvinciaListInput { PaisId = pais.Id + 1, MaxResultCount = 10 })).TotalCount);
            // The country is deleted before its province, and both are recovered in that same
            // order below.
            await _service.DeletePais(new EntityDto<long>(pais.Id));
            await _service.DeleteProvincia(new EntityDto<long>(provincia.Id));
            Assert.Equal(0, (await _service.GetPaisesForList(new() { MaxResultCount = 10 })).TotalCount);
            await _service.RecoverPais(new EntityDto<long>(pais.Id));
            await _service.RecoverProvincia(new EntityDto<long>(provincia.Id));
            Assert.Equal("Argentina", (await _service.GetPaisForEdit(new EntityDto<long>(pais.Id))).PaisName);
            // The filter "Ju" matches the renamed province under the recovered country.
            Assert.Equal(1, (await _service.GetProvinciasForList(new ProvinciaListInput { Filter = "Ju", PaisId = pais.Id, MaxResultCount = 10 })).TotalCount);
        }

        [Fact]
        public async Task A_branch_is_edited_with_its_location_and_one_branch_a_company_is_headquarter()
        {
            var (country, state, city) = Location();
            // Its code matches the seeded country's FlagCode "uy". The edit view's
            // PhoneCountryCode is expected to show this row's name "+598".
            await Descriptive("TIPO_BANDERA", "uy", "+598");
            var empresa = await _service.CreateOrUpdateEmpresa(new EmpresaEditInput { TradeName = "Acme", IsActive = true });
            var main = await _service.CreateOrUpdateSucursal(new SucursalEditInput { EmpresaId = empresa.Id, BranchOfficeName = "Centro", BranchOfficeCode = "001", IsActive = true, CountryId = country, StateId = state, CityId = city });
            // Norte is created without any location.
            var north = await _service.CreateOrUpdateSucursal(new SucursalEditInput { EmpresaId = empresa.Id, BranchOfficeName = "Norte", BranchOfficeCode = "002", IsActive = true });

            // The edit view is read before the headquarter calls, so it reflects Centro as it was
            // created.
            var edit = await _service.GetSucursalForEdit(new EntityDto(main.Id));
            await _service.SetSucursalAsHeadquarter(new EntityDto(main.Id));
            // Setting Norte after Centro must leave Norte as the company's only headquarter, as
            // the predicate check below asserts.
            await _service.SetSucursalAsHeadquarter(new EntityDto(north.Id));

            Assert.Equal(("Uruguay", "Montevideo", "+598"), (edit.Country.Name, edit.State.Name, edit.PhoneCountryCode.Name));
            // The edit view lists only the cities of the branch's state, here the single
            // Montevideo city.
            Assert.Equal(city, Assert.Single(edit.Cities).Id);
            Assert.Equal(country, Assert.Single(await _service.GetCountriesForSelect("UY")).Id);
            Assert.Equal(state, Assert.Single((await _service.GetStates(country)).Items).Id);
            Assert.Equal(city, Assert.Single((await _service.GetCities(state)).Items).Id);
            Assert.Equal(north.Id, Assert.Single(await _service.GetSucursalesForSelect(empresa.Id), s => s.IsHeadquarter).Id);
            // The expected count is 3 while this test creates two branches, so rows beyond these
            // two also match this input.
            Assert.Equal(3, (await _service.GetSucursalesForUIList(new SucursalListInput { BranchOfficeId = main.Id, Filter = "0", MaxResultCount = 10 })).TotalCount);
            await _service.DeleteSucursal(new EntityDto(north.Id));
            Assert.Single(await _service.GetSucursalesForSelect(empresa.Id));
            await _service.RecoverDeletedSucursal(new EntityDto(north.Id));
            // Recovery brings Norte back, so both branches are offered again.
            Assert.Equal(2, (await _service.GetSucursalesForSelect(empresa.Id)).Length);
        }

        [Fact]
        public async Task The_navigation_follows_the_tenant_features_and_client_columns_offer_their_descriptive_tables()
        {
            var tenantId = AbpSession.TenantId;
            // Turns the Banks feature off for the tenant. Bank is then expected to be the only
            // repository with navigation disabled.
            await Resolve<TenantManager>().SetFeatureValuesAsync(tenantId.Value, new NameValue("CompliancePlatform.Banks", "false"));
            // Seeds one descriptive per table, with code table + "1", e.g. "Bank1", so each
            // column's options can be checked for it.
            foreach (var table in new[] { "Country", "State", "MainActivity", "Bank" })
            {
                await Descriptive(table, table + "1", table);
            }

            var repositories = await Resolve<CommonsRepositoryProvider>().GetRepositoriesAsync(tenantId);
            // The cast assumes every option for the client route is a DescriptiveColumnOption, and
            // it throws otherwise.
            var options = (await Resolve<DescriptiveRepositoryServices>().GetColumnsOptionsAsync(tenantId, AuthorizationCommons.Routes.Client)).Cast<DescriptiveColumnOption>().ToList();

            Assert.Equal(new[] { "Bank" }, repositories.Where(r => !r.IsNavigationEnabled).Select(r => r.Name));
            // State has data but is not a client column. Country, MainActivity and Bank are
            // expected in that order.
            Assert.Equal(new[] { "Country", "MainActivity", "Bank" }, options.Select(o => o.ColumnName));
            // Each option list starts with an empty code followed by the one descriptive seeded
            // for that column.
            Assert.All(options, o => Assert.Equal(new[] { "", o.ColumnName + "1" }, o.Options.Select(v => v.Code)));
        }

        [Fact]
        public void A_numerator_is_stored_and_read_back_and_an_unknown_one_reads_as_null()
        {
            // The numerator goes through a SqlServerApi DbContext opened on the default connection
            // string, not through the base class helper.
            var context = SqlServerApi.GetSqlServerApi(Resolve<IAbpStartupConfiguration>().DefaultNameOrConnectionString).DbContext;

            new Numerator(1, "Clientes") { Value = 7 }.CreateOrUpdateNumerator(context);
            // A second write for the same tenant and name updates the stored value, so the read
            // below returns 8 and not 7.
            new Numerator(1, "Clientes") { Value = 8 }.CreateOrUpdateNumerator(context);

            Assert.Equal(8, context.GetNextNumerator(1, "Clientes").Value);
            // Another tenant id with the same name yields null, not a default numerator.
            Assert.Null(context.GetNextNumerator(2, "Clientes"));
        }

        /// <summary>
        /// Passes no Id, so each call creates a new active descriptive.
        /// </summary>
        private Task<DescriptiveDto> Descriptive(string table, string code, string name)
        {
            return _service.CreateOrUpdateDescriptive(new DescriptiveEditInput { PartitionKey = table, Code = code, Name = name, IsActive = true });
        }

        /// <summary>
        /// Saves after each insert so that the generated Id can be used as the next row's foreign
        /// key. All three rows belong to the session's tenant.
        /// </summary>
        private (long, long, long) Location()
        {
            var tenantId = AbpSession.TenantId;
            return UsingDbContext(c =>
            {
                var country = c.Countries.Add(new Country { TenantId = tenantId, Code = "UY", Name = "Uruguay", FlagCode = "uy" }).Entity;
                c.SaveChanges();
                var state = c.States.Add(new State { TenantId = tenantId, CountryId = country.Id, Name = "Montevideo" }).Entity;
                c.SaveChanges();
                var city = c.Cities.Add(new City { TenantId = tenantId, CountryId = country.Id, StateId = state.Id, Name = "Montevideo" }).Entity;
                c.SaveChanges();
                return (country.Id, state.Id, city.Id);
            });
        }
    }
}
