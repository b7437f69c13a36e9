/*
 * Tests the segment services and the rule set builder over descriptive entries, using the test
 * info services and value provider. The static constructor registers the info services and the
 * value provider once in the global container. Each test instance registers the descriptive
 * segment provider in the test container and forwards data services to the static container. The
 * segment tests check filtering by category, scoping by tenant and soft delete, and the refusal of
 * unknown filter operators; the builder tests check sorted merged data sets, lookup by class name
 * and permissions; the last test checks where data settings are stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.Dtos;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Segments;
using Peltafen.Compliance.Data.Settings;
using Xunit;

namespace Peltafen.Compliance.Tests.Data
{
    public class SegmentAndRuleSetBuilderTests : ComplianceTestBase
    {
        /// <summary>
        /// A static constructor runs once per type, so these global registrations are added once
        /// however many tests run.
        /// </summary>
        static SegmentAndRuleSetBuilderTests()
        {
            // The rule builder asks the static container for every info service and value provider.
            IocManager.Instance.Register<ISegmentedInfoService, CountrySegmentedInfoService>(DependencyLifeStyle.Transient);
            IocManager.Instance.Register<ISegmentedInfoService, BankSegmentedInfoService>(DependencyLifeStyle.Transient);
            IocManager.Instance.Register<IValueProvider, RiskLevelValueProvider>(DependencyLifeStyle.Transient);
        }

        public SegmentAndRuleSetBuilderTests()
        {
            // Registered in the test container so the segment services can find the Descriptives
            // provider.
            LocalIocManager.Register<ISegmentProvider, DescriptiveSegmentProvider>(DependencyLifeStyle.Transient);
            // The people segment provider reads the person form tabs through the static container.
            StaticContainer.Forward(LocalIocManager, typeof(DataServices), typeof(IUnitOfWorkManager), typeof(IRepository<DynamicFormConfig, long>));
        }

        [Fact]
        public async Task Segment_options_are_chosen_by_category()
        {
            // Categories are given comma separated; of the test provider's segments only Countries
            // carries Geo, and the test expects it to be the only match.
            var segments = await Resolve<ISegmentApplicationService>().GetSegmentOptions("Geo,Other");

            Assert.Equal("Countries", Assert.Single(segments).Name);
        }

        [Fact]
        public void A_segment_counts_and_reads_the_tenants_live_rows_that_meet_its_filters()
        {
            var tenantId = AbpSession.TenantId.Value;
            // The tenant gets B1 live and B2 soft-deleted, plus a Country row that the Bank filter
            // leaves out.
            AddDescriptive(tenantId, "Bank", "B1", false);
            AddDescriptive(tenantId, "Bank", "B2", true);
            AddDescriptive(tenantId, "Country", "AR", false);
            // B3 belongs to another tenant.
            AddDescriptive(tenantId + 1, "Bank", "B3", false);
            var service = Resolve<ISegmentService>();
            var banks = DescriptiveSegmentProvider.Segment("Banks", "Bank");

            // By default only the tenant's live Bank rows count, which is B1 alone.
            Assert.Equal(1, service.CountSegmentedData(tenantId, banks));
            // Passing true drops the tenant condition but not the deleted one, so B1 and B3 count,
            // and B2 still does not.
            Assert.Equal(2, service.CountSegmentedData(tenantId, banks, true));
            // Rows come back as models whose properties are read by name.
            Assert.Equal("B1", Assert.Single(service.GetSegmentedData(tenantId, banks)).GetValue("Code"));
            // Sorting the codes makes the comparison independent of the order the query returns
            // rows in.
            Assert.Equal(new[] { "B1", "B3" }, service.GetSegmentedData(tenantId, banks, true).Select(m => (string)m.GetValue("Code")).OrderBy(c => c));
        }

        [Fact]
        public void A_segment_filter_with_an_unknown_operator_is_refused()
        {
            var segment = DescriptiveSegmentProvider.Segment("Banks", "Bank");
            // An operator outside the known ones is expected to raise ArgumentException.
            segment.Filters[0].Operator = "; DROP TABLE";

            Assert.Throws<ArgumentException>(() => Resolve<ISegmentService>().CountSegmentedData(AbpSession.TenantId, segment));
        }

        [Fact]
        public async Task The_rule_builder_merges_the_data_sets_and_asks_services_and_providers_by_class_name()
        {
            var builder = Resolve<IRuleSetBuilderApplicationService>();

            // The application's own info services (forwarded by other tests) may be there too.
            var names = (await builder.GetDataSets(new GetDataSetsInput())).Select(d => d.Name).ToList();
            // The merged list must be sorted by name; comparing it with its own sorted copy checks
            // this whatever other services are registered.
            Assert.Equal(names.OrderBy(n => n), names);
            // Intersect keeps the order of names, so this checks that both test data sets are
            // present, with Bancos before Paises.
            Assert.Equal(new[] { "Bancos", "Paises" }, names.Intersect(new[] { "Bancos", "Paises" }));
            // Limiting the services to one class name returns only that service's data sets.
            Assert.Equal("Paises", Assert.Single(await builder.GetDataSets(new GetDataSetsInput { services = new[] { nameof(CountrySegmentedInfoService) } })).Name);
            // The country service echoes the column name as the option value.
            Assert.Equal("Code", Assert.Single(await builder.GetDataSetColumnValueOptions(nameof(CountrySegmentedInfoService), "Paises", "Code")).Value);
            // One selected value, AR, with step 2 gives one option whose value is 2.
            Assert.Equal("2", Assert.Single(await builder.GetDataSetColumnBuildStepOptions(nameof(CountrySegmentedInfoService), "Paises", "Code", 2, new[] { "AR" })).Value);
            // Value providers are listed by class name.
            Assert.Equal(nameof(RiskLevelValueProvider), Assert.Single(await builder.GetValueProviders()).Name);
            Assert.Equal(2, (await builder.GetValueProviderOptions(nameof(RiskLevelValueProvider))).Length);
            // A provider name that matches no class raises InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => builder.GetValueProviderOptions("Unknown"));
            // A new user without the builder's permission makes the next call fail authorization.
            AbpSession.UserId = CreateUser("reader");
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => builder.GetDataSets(new GetDataSetsInput()));
        }

        [Fact]
        public async Task Data_settings_are_stored_and_read_back()
        {
            var service = Resolve<IDataSettingsApplicationService>();

            // Settings are passed and kept as strings.
            await service.UpdateSettings(new DataSettingsEditDto { ObtainFrom = "Agent", KeepInCache = "True" });

            var settings = await service.GetSettings();
            Assert.Equal("Agent", settings.ObtainFrom);
            Assert.Equal("True", settings.KeepInCache);
            // The application-level value stays empty, so the update is stored at a narrower scope
            // than the application.
            Assert.Equal("", await Resolve<ISettingManager>().GetSettingValueForApplicationAsync(AppSettings.DataSourceConfiguration.ObtainFrom));
        }

        /// <summary>
        /// Saves one active Descriptive in its own context, with its name equal to its code and
        /// soft-deleted when isDeleted is true.
        /// </summary>
        private void AddDescriptive(int tenantId, string partitionKey, string code, bool isDeleted)
        {
            UsingDbContext(context =>
            {
                context.Descriptives.Add(new Descriptive { TenantId = tenantId, PartitionKey = partitionKey, Code = code, Name = code, IsActive = true, IsDeleted = isDeleted });
                return context.SaveChanges();
            });
        }
    }
}
