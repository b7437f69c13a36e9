/*
 * Runs the data capture import for people repositories from start to finish. A column mapping is
 * saved for the repository, the file bytes are queued through ImportServiceJobLauncher, a waiting
 * job is executed directly, and the run log is read back from the stored binary objects. The tests
 * then read persons and customers from the database. They check that imports keep one row per
 * identification, find a person under its parent company and log unknown identification types. A
 * last test checks the services and column-option counts the repository factory gives each people
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.Capture;
using Peltafen.Compliance.Data.Repos;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class PeopleImportTests : ComplianceTestBase
    {
        private readonly IDataCaptureApplicationService _dataCapture;
        private readonly int _tenantId;

        public PeopleImportTests()
        {
            // All forwarding and registration happens before the data capture service is resolved,
            // so the import path can reach these services and the HTTP context accessor.
            StaticContainer.Forward(LocalIocManager, typeof(IUnitOfWorkManager), typeof(IRepository<Repository, string>), typeof(IAbpSession),
                typeof(IRecurringBackgroundWorkerManager), typeof(RepositoryFactory));
            LocalIocManager.IocContainer.Register(
                Component.For<IHttpContextAccessor>().ImplementedBy<HttpContextAccessor>().LifestyleSingleton(),
                Component.For<IWebHostEnvironment>().Instance(new Data.DataCaptureTests.HostEnvironment()));
            _dataCapture = Resolve<IDataCaptureApplicationService>();
            _tenantId = AbpSession.TenantId.Value;
        }

        /// <summary>
        /// Imports the lines through a separated file import of the repository that maps its columns in the order of
        /// the header, as the file import endpoint queues it, and returns the run log.
        /// </summary>
        private async Task<string> ImportAsync(string repository, string header, params string[] lines)
        {
            // Column i of the header maps to index i, so IdentificationTypeId;IdentificationNumber
            // gives indexes 0 and 1. Only the lines are sent, so they must keep the header's
            // column order.
            var columns = header.Split(';');
            await _dataCapture.CreateOrUpdatePlainTextImportConfiguration(new PlainTextImportConfigurationEditInput
            {
                RepositoryName = repository,
                Delimiter = ";",
                FileFormat = ConfigurationType.PlainTextDelimiters,
                ColumnMappings = columns.Select((name, i) => new PlainTextColumnMapping { ColumnName = name, Index = i }).ToList()
            });
            // Single expects one configuration per repository. Each test imports a given
            // repository at most once.
            var id = (await _dataCapture.GetPlainTextImportConfigurations(repository)).Single().Id;
            // A random file name keeps runs apart. Lines are joined with CRLF and encoded as
            // ASCII, so any non-ASCII character would be sent as a question mark.
            await Resolve<ImportServiceJobLauncher>().EnqueueImportProcess(_tenantId, AbpSession.GetUserId(), id, $"{Guid.NewGuid():N}.txt",
                Encoding.ASCII.GetBytes(string.Join("\r\n", lines)));
            // The last of up to 100 waiting jobs is executed, using the JSON args the launcher
            // stored.
            var job = (await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100)).Last();
            await Resolve<ImportServiceAsyncBackgroundJob>().ExecuteAsync(JsonConvert.DeserializeObject<ImportServiceArgs>(job.JobArgs));
            // The log is the binary object whose description starts with DataImportProcess [id].
            // Single fails if there is none or more than one.
            return Encoding.UTF8.GetString(UsingDbContext(c => c.BinaryObjects.Single(b => b.Description.StartsWith($"DataImportProcess [{id}]"))).Bytes);
        }

        [Fact]
        public async Task Imported_persons_and_customers_are_kept_once_per_identification()
        {
            // Seeds a DNI type. Person lines carry its id in their first column.
            var typeId = UsingDbContext(c =>
            {
                var type = c.IdentificationType.Add(new IdentificationType { TenantId = _tenantId, Name = "DNI" }).Entity;
                c.SaveChanges();
                return type.Id;
            });

            // Both lines carry identification 30111. The second line, with Ana Maria and an empty
            // birth date, is expected to update the first person, not add another, and the earlier
            // birth date is kept.
            await ImportAsync(EntityNames.Person, "IdentificationTypeId;IdentificationNumber;Surname;Name;FechaNacimiento;CommonsEmpresaId;CommonsSucursalId;ExternalCustomerNo;Nationality;Email;Phone",
                $"{typeId};30111;Perez;Ana;1990-05-01;;;;;;", $"{typeId};30111;Perez;Ana Maria;;;;;;;");
            // Customer lines name the type as text. DNI;30111 matches the imported person, and
            // DNI;30222 is expected to add a second person. XYZ is unknown and only shows up in
            // the log.
            var log = await ImportAsync(EntityNames.Customer, "IdentificationType;IdentificationNumber;BusinessName;Status;BusinessCommercialTradeName;Nationality;ClientType;CommonsEmpresaId;CommonsSucursalId;CondominioFiscal",
                "DNI;30111;Acme;Active;;;Permanent;;;Yes", "DNI;30222;Beta;Pending;;;;;;", "XYZ;1;Gamma;;;;;;;");

            var persons = UsingDbContext(c => c.Persons.OrderBy(p => p.DocumentNumber).ToList());
            Assert.Equal(new[] { "30111", "30222" }, persons.Select(p => p.DocumentNumber));
            // Ana Maria shows the second line won. The 1990-05-01 date survives the empty value,
            // and IsCustomer was set by the customer import.
            Assert.Equal(("Ana Maria", new DateTime(1990, 5, 1), true), (persons[0].FirstNames, persons[0].FechaNacimiento.Value, persons[0].IsCustomer));
            Assert.NotNull(persons[0].SystemLastModificationTime);
            // Acme's Active, Permanent and Yes are expected as 1, 1 and true. Beta's Pending and
            // empty values are expected as 0, 0 and false.
            Assert.Equal(new[] { ("Acme", 1, 1, true), ("Beta", 0, 0, false) }, UsingDbContext(c => c.Customers.OrderBy(x => x.BusinessName).ToList()).Select(x => (x.BusinessName, x.Status, x.ClientType, x.CondominioFiscal)));
            Assert.Contains("Unknown identification type XYZ", log);
        }

        [Fact]
        public async Task An_imported_person_of_a_company_is_found_in_its_parent_company()
        {
            var typeId = UsingDbContext(c =>
            {
                // Company 1 has EmpresaMatrizId 2, and the existing person belongs to company 2.
                c.Add(new Empresa { Id = 1, TenantId = _tenantId, Nombre = "Filial", EmpresaMatrizId = 2 });
                c.Add(new Empresa { Id = 2, TenantId = _tenantId, Nombre = "Matriz" });
                var type = c.IdentificationType.Add(new IdentificationType { TenantId = _tenantId, Name = "DNI" }).Entity;
                c.SaveChanges();
                c.Persons.Add(new Person { TenantId = _tenantId, EmpresaId = 2, TipoDocumentoIdentidadId = type.Id, DocumentNumber = "30111", FirstNames = "Ana" });
                c.SaveChanges();
                return type.Id;
            });

            // The line names company 1. The expected result is the existing company-2 person,
            // updated, rather than a new person in company 1.
            await ImportAsync(EntityNames.Person, "IdentificationTypeId;IdentificationNumber;Surname;Name;FechaNacimiento;CommonsEmpresaId;CommonsSucursalId;ExternalCustomerNo;Nationality;Email;Phone",
                $"{typeId};30111;Perez;Ana Maria;;1;;;;;");

            var person = UsingDbContext(c => c.Persons.Single());
            Assert.Equal((2, "Ana Maria"), (person.EmpresaId.Value, person.FirstNames));
        }

        [Fact]
        public async Task Each_people_repository_is_described_and_stored_by_its_own_services()
        {
            var factory = Resolve<RepositoryFactory>();
            var expected = new Dictionary<string, (Type, int)>
            {
                // Each entry pairs a repository name with its expected data service type and the
                // number of column options it returns.
                [EntityNames.Customer] = (typeof(CustomerDataServices), 37),
                [EntityNames.Supplier] = (typeof(SupplierDataServices), 10),
                [EntityNames.Person] = (typeof(PersonDataServices), 11),
                [EntityNames.Domicilio] = (typeof(DomicilioCaptureOnlyDataServices), 19),
                [EntityNames.PersonActividad] = (typeof(PersonActividadCaptureOnlyDataServices), 7),
                [EntityNames.CorporateStructure] = (typeof(CorporateStructureCaptureOnlyDataServices), 5)
            };

            foreach (var (name, (dataServices, columns)) in expected)
            {
                var services = factory.GetRepositoryServices(name);
                Assert.Equal((dataServices, columns), (services.GetRepositoryDataServiceType(name), (await services.GetColumnsOptionsAsync(_tenantId, name)).Count()));
            }

            // Bank, a name outside the people repositories, is expected to get
            // DescriptiveRepositoryServices.
            Assert.IsType<DescriptiveRepositoryServices>(factory.GetRepositoryServices("Bank"));
        }
    }
}
