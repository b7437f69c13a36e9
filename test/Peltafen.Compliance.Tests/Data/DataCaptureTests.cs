/*
 * Drives data capture from a stored configuration to stored rows. For plain text, a configuration
 * is saved and a file is queued through the job launcher. The queued background job is then run
 * inline, and the results are read from the descriptive lists and from the run log stored as a
 * binary object. API configurations are saved, listed and exported as JSON and PDF, and rows are
 * pushed through the v1 API service by placing a request body on a fake HTTP context. The
 * constructor prepares StaticContainer and the web host services before resolving the capture
 * service.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.UI;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.Capture;
using Peltafen.Compliance.Data.Capture.Services;
using Peltafen.Compliance.Data.Repos;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.Data
{
    public class DataCaptureTests : ComplianceTestBase
    {
        private readonly IDataCaptureApplicationService _dataCapture;

        public DataCaptureTests()
        {
            // Forwards these types from this instance's IoC manager, so StaticContainer resolves
            // them from the current test's container.
            StaticContainer.Forward(LocalIocManager, typeof(IUnitOfWorkManager), typeof(IRepository<Repository, string>), typeof(IAbpSession),
                typeof(IRecurringBackgroundWorkerManager), typeof(RepositoryFactory), typeof(DescriptiveDataServices), typeof(DescriptiveTablesProvider));
            // The service takes the web host's environment and HTTP context, which the web host registers.
            LocalIocManager.IocContainer.Register(
                Component.For<IHttpContextAccessor>().ImplementedBy<HttpContextAccessor>().LifestyleSingleton(),
                Component.For<IWebHostEnvironment>().Instance(new HostEnvironment()));
            // Resolved only after the registrations above, because the service takes the
            // environment and the HTTP context accessor.
            _dataCapture = Resolve<IDataCaptureApplicationService>();
        }

        /// <summary>
        /// Only ContentRootPath, set to the test output folder, and EnvironmentName have values;
        /// every other member is left null.
        /// </summary>
        internal class HostEnvironment : IWebHostEnvironment
        {
            public string WebRootPath { get; set; }

            public IFileProvider WebRootFileProvider { get; set; }

            public string ApplicationName { get; set; }

            public IFileProvider ContentRootFileProvider { get; set; }

            public string ContentRootPath { get; set; } = AppContext.BaseDirectory;

            public string EnvironmentName { get; set; } = "Test";
        }

        /// <summary>
        /// Always uses ";" as the delimiter. The columns are kept in the order they are passed.
        /// </summary>
        private Task<PlainTextImportConfigurationEditInput> CreatePlainTextAsync(string repository, ConfigurationType format, params PlainTextColumnMapping[] columns)
        {
            return _dataCapture.CreateOrUpdatePlainTextImportConfiguration(new PlainTextImportConfigurationEditInput
            {
                RepositoryName = repository,
                Delimiter = ";",
                FileFormat = format,
                ColumnMappings = columns.ToList()
            });
        }

        /// <summary>
        /// Single throws unless the repository has exactly one plain-text configuration.
        /// </summary>
        private async Task<long> ConfigurationIdAsync(string repository)
        {
            return (await _dataCapture.GetPlainTextImportConfigurations(repository)).Single().Id;
        }

        /// <summary>
        /// Posts the file as the file import endpoint does, runs the job it enqueues and returns the run log.
        /// </summary>
        private async Task<string> ImportFileAsync(long configurationId, string content)
        {
            // Each call uses a fresh random file name and sends the text as UTF-8 bytes.
            await Resolve<ImportServiceJobLauncher>().EnqueueImportProcess(AbpSession.GetTenantId(), AbpSession.GetUserId(), configurationId,
                $"{Guid.NewGuid():N}.txt", Encoding.UTF8.GetBytes(content));
            // The last of up to 100 waiting jobs is taken as the one just enqueued, and its type
            // is checked before it runs.
            var job = (await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100)).Last();
            Assert.Equal(typeof(ImportServiceAsyncBackgroundJob), Type.GetType(job.JobType));

            // Runs the job inline with the arguments deserialized from the JSON the store kept.
            await Resolve<ImportServiceAsyncBackgroundJob>().ExecuteAsync(JsonConvert.DeserializeObject<ImportServiceArgs>(job.JobArgs));

            // The log is found by a description prefix holding the configuration id. Single
            // assumes one import run per configuration within a test.
            var log = UsingDbContext(c => c.BinaryObjects.Single(b => b.Description.StartsWith($"DataImportProcess [{configurationId}]")));
            return Encoding.UTF8.GetString(log.Bytes);
        }

        private async Task<string[]> DescriptivesAsync(string partitionKey)
        {
            var rows = await Resolve<ICommonsApplicationService>().GetDescriptivesForList(new DescriptiveListInput { PartitionKey = partitionKey });
            // Joins code and trimmed name, then sorts, so assertions do not depend on storage
            // order or padding.
            return rows.Select(d => $"{d.Code} {d.Name.Trim()}").OrderBy(x => x).ToArray();
        }

        [Fact]
        public async Task Plain_text_configurations_are_stored_listed_and_deleted()
        {
            await CreatePlainTextAsync("Bank", ConfigurationType.PlainTextDelimiters,
                new PlainTextColumnMapping { ColumnName = "Code", Index = 0 }, new PlainTextColumnMapping { ColumnName = "Name", Index = 1 });
            // A second save for the same repository adds no row. One configuration stays, still
            // listing Code and Name, and its first mapping carries the new DefaultValue "X".
            await CreatePlainTextAsync("Bank", ConfigurationType.PlainTextDelimiters, new PlainTextColumnMapping { ColumnName = "Code", Index = 0, DefaultValue = "X" });

            var stored = Assert.Single(await _dataCapture.GetPlainTextImportConfigurations("Bank"));
            Assert.Equal((";", "Code Name", "X"), (stored.Delimiter, string.Join(" ", stored.ColumnMappings.Select(c => c.ColumnName)), stored.ColumnMappings[0].DefaultValue));

            await _dataCapture.DeleteImportConfiguration(new EntityDto<long>(stored.Id));
            Assert.Empty(await _dataCapture.GetPlainTextImportConfigurations("Bank"));
        }

        [Fact]
        public async Task A_separated_file_stores_its_rows_and_logs_the_rows_that_fail()
        {
            await CreatePlainTextAsync("Bank", ConfigurationType.PlainTextDelimiters,
                new PlainTextColumnMapping { ColumnName = "Code", Index = 0 }, new PlainTextColumnMapping { ColumnName = "Name", Index = 1 });

            // The middle line has no delimiter, so it is logged as not imported while the two good
            // lines are stored.
            var log = await ImportFileAsync(await ConfigurationIdAsync("Bank"), "B01;Banco Uno\r\nBROKEN\r\nB02;Banco Público\r\n");

            Assert.Equal(new[] { "B01 Banco Uno", "B02 Banco Público" }, await DescriptivesAsync("Bank"));
            Assert.Contains("Row not imported: Line: BROKEN", log);
            // Rows that import fine are not written to the log.
            Assert.DoesNotContain("B01", log);
            // A successful import stamps the repository with its last import time.
            Assert.NotNull(UsingDbContext(c => c.Repositories.Single(r => r.RepositoryName == "Bank")).LastImportTimeStamp);
        }

        [Fact]
        public async Task A_fixed_length_file_is_cut_at_its_columns_positions()
        {
            // Code takes characters 0 to 2 and Name the 9 that follow, so "M01Industria" gives
            // "M01" and "Industria". "Logística" is also 9 characters long.
            await CreatePlainTextAsync("MainActivity", ConfigurationType.PlainTextFixedLength,
                new PlainTextColumnMapping { ColumnName = "Code", Index = 0, StartIndex = 0, Length = 3 },
                new PlainTextColumnMapping { ColumnName = "Name", Index = 1, StartIndex = 3, Length = 9 });

            await ImportFileAsync(await ConfigurationIdAsync("MainActivity"), "M01Industria\r\nM02Logística\r\n");

            Assert.Equal(new[] { "M01 Industria", "M02 Logística" }, await DescriptivesAsync("MainActivity"));
        }

        [Fact]
        public void An_imports_position_is_kept_in_a_unit_of_work_of_its_own()
        {
            var id = UsingDbContext(c =>
            {
                var position = c.LastImportedPosition.Add(new LastImportedPosition { TenantId = AbpSession.TenantId, ExecutionId = "e1", Folder = "/in", File = "a.txt" }).Entity;
                c.SaveChanges();
                return position.Id;
            });

            // Calls the non-public method by reflection, with folder and file joined as
            // "/in/a.txt" and position 42. Reading the row back through a new context shows the
            // call committed the change on the existing row.
            typeof(ImportServiceBase).GetMethod("SetLastImportedPosition", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Resolve<ImportPlainTextFileWithSeparatorsService>(), new object[] { AbpSession.TenantId, "e1", "/in/a.txt", 42L });

            Assert.Equal(42, UsingDbContext(c => c.LastImportedPosition.Single(p => p.Id == id).Position));
        }

        [Fact]
        public async Task A_configuration_without_a_mandatory_column_is_refused_and_imports_nothing()
        {
            // Only Code is mapped, and the refusals below show that this is not enough for Bank.
            await CreatePlainTextAsync("Bank", ConfigurationType.PlainTextDelimiters, new PlainTextColumnMapping { ColumnName = "Code", Index = 0 });

            var id = await ConfigurationIdAsync("Bank");
            var fileName = $"{Guid.NewGuid():N}.txt";

            // The refusal surfaces as a ConfigurationException from the whole import path.
            await Assert.ThrowsAsync<Compliance.Errors.ConfigurationException>(() => ImportFileAsync(id, "B01;Banco Uno\r\n"));
            // A retry of the refused file under the same name is checked again.
            for (var i = 0; i < 2; i++)
            {
                // Queuing the same file name twice is refused both times, so a refused name is not
                // remembered as done.
                await Assert.ThrowsAsync<Compliance.Errors.ConfigurationException>(() => Resolve<ImportServiceJobLauncher>().EnqueueImportProcess(AbpSession.GetTenantId(), AbpSession.GetUserId(), id, fileName, new byte[] { 66 }));
            }
            // None of the refused attempts stored any row.
            Assert.Empty(await DescriptivesAsync("Bank"));
        }

        [Fact]
        public async Task A_configuration_of_an_unknown_repository_is_refused()
        {
            // Only the fact of a failure is asserted, for both the plain-text and the API
            // configuration kinds.
            await Assert.ThrowsAnyAsync<Exception>(() => CreatePlainTextAsync("Nowhere", ConfigurationType.PlainTextDelimiters, new PlainTextColumnMapping { ColumnName = "Code" }));
            await Assert.ThrowsAnyAsync<Exception>(() => _dataCapture.CreateOrUpdateApiImportConfiguration(new ApiImportConfigurationEditInput
            {
                RepositoryName = "Nowhere",
                ImportApiConfiguration = new ImportApiConfiguration()
            }));
        }

        [Fact]
        public async Task Api_configurations_are_stored_documented_and_rows_pushed_for_them_are_stored()
        {
            await _dataCapture.CreateOrUpdateApiImportConfiguration(new ApiImportConfigurationEditInput
            {
                RepositoryName = "Country",
                ImportApiConfiguration = new ImportApiConfiguration { ContentType = "application/json", ListPath = "Rows" },
                ColumnMappings =
                {
                    new ColumnMapping { ColumnName = "Code", Path = "iso", Index = 0 },
                    new ColumnMapping { ColumnName = "Name", Path = "name.common", Index = 1, OptionMappings = new[] { new OptionInputPair { InputValue = "ROU", OutputValue = "Uruguay" } } }
                },
                ColumnNameOptions = { new RepositoryColumnOptions { ColumnName = "Name", OptionMappings = new[] { new OptionMapping { DefaultInputValue = "ROU", MappedValue = "Uruguay" } } } }
            });
            // The filter "Coun" matches the Country configuration, which is listed once.
            var listed = Assert.Single((await _dataCapture.GetApiImportConfigurationForList(new PagedSortedAndFilteredInputDto { MaxResultCount = 10, Filter = "Coun" })).Items);
            Assert.Equal("Países", listed.Repository.FriendlyName);
            var forEdit = await _dataCapture.GetApiImportConfigurationForEdit(new EntityDto<long>(listed.Id));
            // The edit view lists options for both mapped columns, Code and Name, although options
            // were sent only for Name.
            Assert.Equal(new[] { "Code", "Name" }, forEdit.ColumnNameOptions.Select(c => c.ColumnName));
            Assert.Equal("ROU", (await _dataCapture.GetRepositoryColumnOptionsMappings("Country", "Name")).Single().DefaultInputValue);
            var json = await _dataCapture.GetApiImportConfigurationJsonFileDto(new EntityDto<long>(listed.Id));
            // The JSON export is kept in the temp file cache and read back by its token.
            Assert.Contains("\"ListPath\":\"Rows\"", Encoding.UTF8.GetString(Resolve<ITempFileCacheManager>().GetFile(json.FileToken)));

            // The body names the configuration by ConfigurationID and lists rows under "Rows", the
            // configured ListPath. "name.common" reads the nested value, "ROU" is mapped to
            // "Uruguay" and "Chile" passes unchanged.
            await PushAsync($"{{\"ConfigurationId\":\"{listed.ConfigurationID}\",\"Rows\":[{{\"iso\":\"UY\",\"name\":{{\"common\":\"ROU\"}}}},{{\"iso\":\"CL\",\"name\":{{\"common\":\"Chile\"}}}}]}}");
            Assert.Equal(new[] { "CL Chile", "UY Uruguay" }, await DescriptivesAsync("Country"));

            // A ConfigurationId that matches no configuration is refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => PushAsync($"{{\"ConfigurationId\":\"{Guid.NewGuid()}\",\"Rows\":[]}}"));
            await _dataCapture.DeleteImportConfigurationApi(new EntityDto<long>(listed.Id));
            Assert.Equal(0, (await _dataCapture.GetApiImportConfigurationForList(new PagedSortedAndFilteredInputDto { MaxResultCount = 10 })).TotalCount);
        }

        [Fact]
        public async Task The_documentation_of_an_api_configuration_is_a_pdf()
        {
            // Seeds a country first, since descriptive column options read the tenant's countries.
            await AddCountryAsync();
            // A mapped column that the repository offers no options for, and one whose options have no pair.
            foreach (var (repository, column) in new[] { ("Bank", "Code"), ("Customer", "ClientType") })
            {
                await _dataCapture.CreateOrUpdateApiImportConfiguration(new ApiImportConfigurationEditInput
                {
                    RepositoryName = repository,
                    ImportApiConfiguration = new ImportApiConfiguration { ContentType = "application/json", ListPath = "Rows" },
                    ColumnMappings = { new ColumnMapping { ColumnName = column, Path = "value", Index = 0 } }
                });
            }
            // Ordered by Id, so ids[0] is the Bank configuration and ids[1] the Customer one, in
            // creation order.
            var ids = (await _dataCapture.GetApiImportConfigurationForList(new PagedSortedAndFilteredInputDto { MaxResultCount = 10 })).Items.OrderBy(c => c.Id).Select(c => c.Id).ToArray();

            var pdf = await _dataCapture.GetApiImportConfigurationDocFileDto(new EntityDto<long>(ids[0]));
            var customerPdf = await _dataCapture.GetApiImportConfigurationDocFileDto(new EntityDto<long>(ids[1]));

            Assert.Equal(("application/pdf", "Bank - API Import Mapping Requirements.pdf"), (pdf.FileType, pdf.FileName));
            // The exported bytes start with the PDF header "%PDF".
            Assert.Equal("%PDF", Encoding.ASCII.GetString(Resolve<ITempFileCacheManager>().GetFile(pdf.FileToken), 0, 4));
            Assert.Equal("Customer - API Import Mapping Requirements.pdf", customerPdf.FileName);
        }

        [Fact]
        public async Task Repositories_offered_for_import_are_those_with_import_columns()
        {
            // Of the two names asked for, only Bank comes back.
            var repositories = await _dataCapture.GetRepositories(new GetRepositoriesInput { FilterRepositoryNames = new[] { "Bank", "Client" } });

            Assert.Equal("Bank", Assert.Single(repositories).RepositoryName);
            // Nine repositories are offered when no names are given.
            Assert.Equal(9, (await _dataCapture.GetRepositories(new GetRepositoriesInput())).Length);
            await AddCountryAsync();
            // Bank offers no column options even once a country exists.
            Assert.Empty(await _dataCapture.GetRepositoryColumnsOptions("Bank"));
        }

        [Fact]
        public async Task The_people_repositories_offer_the_column_options_their_services_list()
        {
            // Seeds one identification type and one company for the tenant and keeps their Ids as
            // text.
            var (dni, empresa) = UsingDbContext(c =>
            {
                var type = c.IdentificationType.Add(new IdentificationType { TenantId = AbpSession.GetTenantId(), Name = "DNI" }).Entity;
                var company = c.Empresas.Add(new Empresa { TenantId = AbpSession.GetTenantId(), Nombre = "Matriz" }).Entity;
                c.SaveChanges();
                return (type.Id.ToString(), company.Id.ToString());
            });

            var person = await _dataCapture.GetRepositoryColumnsOptions("Person");
            var customer = await _dataCapture.GetRepositoryColumnsOptions("Customer");

            // Picks the one option set for the column and returns its default input values.
            string[] Values(RepositoryColumnOptions[] options, string column) => options.Single(o => o.ColumnName == column).OptionMappings.Select(m => m.DefaultInputValue).ToArray();
            Assert.Equal(new[] { dni }, Values(person, "IdentificationTypeId"));
            // Only membership is checked for companies, so other companies may be offered too.
            Assert.Contains(empresa, Values(person, "CommonsEmpresaId"));
            // Customer offers the identification type by its name, where Person offers it by Id.
            Assert.Equal(new[] { "DNI" }, Values(customer, "IdentificationType"));
        }

        /// <summary>
        /// The descriptive repositories' column options read the tenant's countries.
        /// </summary>
        private Task AddCountryAsync()
        {
            return Resolve<ICommonsApplicationService>().CreateOrUpdateDescriptive(new DescriptiveEditInput { PartitionKey = "Country", Code = "AR", Name = "Argentina", IsActive = true });
        }

        private async Task PushAsync(string body)
        {
            // Sets a new context with the JSON body on the shared accessor, and ImportAsync reads
            // the request from there.
            var httpContext = new DefaultHttpContext();
            httpContext.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body));
            Resolve<IHttpContextAccessor>().HttpContext = httpContext;
            await Resolve<DataCaptureApiV1ApplicationService>().ImportAsync();
        }
    }
}
