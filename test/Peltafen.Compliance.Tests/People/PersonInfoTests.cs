/*
 * Checks the person-level services that rules and forms build on. PersonSegmentedInfoService lists
 * its data sets, offers column options and evaluates rules against one person's data. The segment,
 * repository and tab-conditioning providers derive their answers from the tabs of the person form.
 * SqlServerApi finds a person through its company group and stores a modification time. A
 * customer's account-officer change event takes effect only when it is already in force. The
 * constructor captures the session tenant and exposes services through StaticContainer. The local
 * Add saves each entity at once, so its generated Id can be used in the next step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Events.Bus;
using Abp.UI;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class PersonInfoTests : ComplianceTestBase
    {
        private readonly int _tenantId;

        public PersonInfoTests()
        {
            // Captured once, because every seeded row and every service call in these tests
            // targets the session's tenant.
            _tenantId = AbpSession.TenantId.Value;
            // Makes the unit-of-work manager and the dynamic-form repository of the test container
            // available through StaticContainer, for the code under test that uses them.
            StaticContainer.Forward(LocalIocManager, typeof(IUnitOfWorkManager), typeof(IRepository<DynamicFormConfig, long>));
        }

        /// <summary>
        /// Saves the entity in its own context and returns it. The Id is filled in by SaveChanges,
        /// so callers can use it as a foreign key right away.
        /// </summary>
        private T Add<T>(T entity) where T : class
        {
            return UsingDbContext(c =>
            {
                c.Add(entity);
                c.SaveChanges();
                return entity;
            });
        }

        private static RuleCondition Condition(string dataSet, string column, string op, string value)
        {
            return new RuleCondition { DataSet = dataSet, Column = column, Operator = op, Value = value };
        }

        [Fact]
        public async Task A_rule_holds_on_a_person_when_each_of_its_conditions_holds_on_the_persons_data()
        {
            var dni = Add(new IdentificationType { TenantId = _tenantId, Name = "DNI" });
            // A DNI person named "Ana", born in 1990 and flagged only as a customer, with a Lima
            // domicile added next. Every condition below is built against this data.
            var person = Add(new Person { TenantId = _tenantId, TipoDocumentoIdentidadId = dni.Id, DocumentNumber = "30111", FirstNames = "Ana", FechaNacimiento = new DateTime(1990, 5, 1), IsCustomer = true });
            Add(new Domicilio { TenantId = _tenantId, PersonId = person.Id, PersonTenantId = _tenantId, City = "Lima" });
            var service = Resolve<PersonSegmentedInfoService>();

            var dataSets = await ((ISegmentedInfoService)service).GetDataSetsAsync();
            // The data sets come in a fixed order, so dataSets[0] is Person. Its columns must
            // include EmpresaId.
            Assert.Equal(new[] { "Person", "PersonDomicilio", "PersonActividad" }, dataSets.Select(d => d.Name));
            Assert.Contains("EmpresaId", dataSets[0].Columns.Select(c => c.Name));
            // Options for TipoDocumentoIdentidadId are the tenant's identification types, so the
            // single seeded one, "DNI", is offered by name.
            Assert.Equal("DNI", Assert.Single(await service.GetDataSetColumnValueOptions(_tenantId, "Person", "TipoDocumentoIdentidadId")).Name);

            // Three conditions that all hold: the lowercase pattern "an%" is expected to match
            // "Ana", the 1990 birth date is before the 2000 cutoff, and the domicile city is Lima.
            var rule = new Rule { Conditions = { Condition("Person", "FirstNames", "LIKE", "an%"), Condition("Person", "FechaNacimiento", "<", "2000-01-01"), Condition("PersonDomicilio", "City", "=", "Lima") } };
            Assert.True((await service.ExecuteRuleAsync(_tenantId, person.Id, rule)).IsValid);
            // Adding IsSupplier = True makes the rule fail, since the person is only a customer.
            // The result still reports the 3 of 4 conditions that matched.
            rule.Conditions.Add(Condition("Person", "IsSupplier", "=", "True"));
            var result = await service.ExecuteRuleAsync(_tenantId, person.Id, rule);
            Assert.Equal((false, 3), (result.IsValid, result.MatchedConditions.Count));
        }

        [Fact]
        public async Task A_condition_outside_the_data_sets_or_of_an_unknown_operator_is_refused()
        {
            var person = Add(new Person { TenantId = _tenantId, DocumentNumber = "30111", EmpresaId = 1 });
            var service = Resolve<PersonSegmentedInfoService>();
            // With people shared between companies, a condition on EmpresaId is refused with a
            // user-friendly exception.
            await Resolve<ISettingManager>().ChangeSettingForTenantAsync(_tenantId, AppSettings.People.SharePeopleBetweenEmpresas, "true");

            await Assert.ThrowsAsync<UserFriendlyException>(() => service.ExecuteRuleAsync(_tenantId, person.Id, new Rule { Conditions = { Condition("Person", "EmpresaId", "=", "1") } }));
            // "~" is not a known operator, so evaluation fails with ArgumentException instead of a
            // user-friendly one.
            await Assert.ThrowsAsync<ArgumentException>(() => service.ExecuteRuleAsync(_tenantId, person.Id, new Rule { Conditions = { Condition("Person", "DocumentNumber", "~", "3") } }));
        }

        [Fact]
        public async Task Person_repositories_segments_and_tab_conditions_come_from_the_person_form_tabs()
        {
            // Three person tabs: Información with Order 1, Coordenadas with 2, and Anexo with 3,
            // which reuses the tab name Información. The segments therefore come out as
            // Información then Coordenadas once duplicates are removed.
            var coordenadas = Add(new DynamicFormConfig { TenantId = _tenantId, EntityName = EntityNames.Person, Name = "Coordenadas", TabName = "Coordenadas", Order = 2, IsActive = true, Controls = { new DynFormControl { ID = "c1", Name = "Email" } } });
            var informacion = Add(new DynamicFormConfig { TenantId = _tenantId, EntityName = EntityNames.Person, Name = "Información", TabName = "Información", Order = 1, IsActive = true, Controls = { new DynFormControl { ID = "c2", Name = "Phone" } } });
            Add(new DynamicFormConfig { TenantId = _tenantId, EntityName = EntityNames.Person, Name = "Anexo", TabName = "Información", Order = 3, IsActive = true });

            Assert.Equal(new[] { "Información", "Coordenadas" }, (await Resolve<PeopleSegmentProvider>().GetSegmentsAsync(_tenantId)).Select(s => s.Name).Distinct());
            // A tab name of the person form resolves to the Person repository, and a name that is
            // not a tab gives null.
            Assert.Equal("Person", (await Resolve<PeopleRepositoryProvider>().GetRepositoryAsync(_tenantId, "Coordenadas")).Name);
            Assert.Null(await Resolve<PeopleRepositoryProvider>().GetRepositoryAsync(_tenantId, "Domicilios"));
            var properties = await Resolve<PeopleTabConditioningPropertiesProvider>().GetPropertiesAsync(EntityNames.Person);
            // The conditioning properties are tied to specific tabs: EmpresaId to the Coordenadas
            // config and AddCompanyBoss to the Información config.
            Assert.Equal(new[] { ("EmpresaId", coordenadas.Id), ("AddCompanyBoss", informacion.Id) }, properties.Select(p => (p.Property, p.TabId)));
        }

        [Fact]
        public void A_person_of_the_parent_company_is_found_from_a_company_of_its_group_and_marked_modified()
        {
            // A parent company and a child company; the person belongs to the parent.
            var matriz = Add(new Empresa { TenantId = _tenantId, Nombre = "Matriz" });
            var filial = Add(new Empresa { TenantId = _tenantId, Nombre = "Filial", EmpresaMatrizId = matriz.Id });
            // The apostrophe in the document number checks that the lookups handle a quote inside
            // the searched value.
            var person = Add(new Person { TenantId = _tenantId, EmpresaId = matriz.Id, TipoDocumentoIdentidadId = 1, DocumentNumber = "O'Brien" });

            var modified = UsingDbContext(c =>
            {
                var api = new SqlServerApi(() => c);
                // Searching from the child company finds the parent's person. Without a company id
                // the same search returns null.
                Assert.Equal(person.Id, api.GetPerson(_tenantId, "O'Brien", 1, filial.Id).Id);
                Assert.Null(api.GetPerson(_tenantId, "O'Brien", 1));
                // The time is written as UTC 03:04:05, and the value read back is expected to be
                // five hours earlier, at 22:04:05 of the previous day.
                api.SetPersonSystemLastModificationTime(person.Id, new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc));
                return api.GetPerson(person.Id).SystemLastModificationTime;
            });
            Assert.Equal(new DateTime(2024, 1, 1, 22, 4, 5), modified);
        }

        [Fact]
        public async Task The_account_officer_change_in_force_is_stored_with_the_callers_work()
        {
            // Two customers: "Acme" gets a change that is already in force, and "Beta" gets one
            // dated a day ahead.
            var customer = Add(new Customer { TenantId = _tenantId, BusinessName = "Acme" });
            var later = Add(new Customer { TenantId = _tenantId, BusinessName = "Beta" });
            var officer = CreateUser("oficial");

            // Both events are triggered inside one unit of work, and completing it saves what the
            // handlers changed.
            using (var uow = Resolve<IUnitOfWorkManager>().Begin())
            {
                var eventBus = Resolve<IEventBus>();
                eventBus.Trigger(new CustomerOficialCuentaChangedEventData(_tenantId, new OficialCuentaChangeEditInput { TenantId = _tenantId, Customer = new CustomerDto { Id = customer.Id }, OficialCuentaUserId = officer }));
                eventBus.Trigger(new CustomerOficialCuentaChangedEventData(_tenantId, new OficialCuentaChangeEditInput { TenantId = _tenantId, Customer = new CustomerDto { Id = later.Id }, OficialCuentaUserId = officer, NovedadTime = DateTime.Now.AddDays(1) }));
                await uow.CompleteAsync();
            }

            // Ordered by business name, Acme gets the officer, while Beta's future-dated change
            // leaves its assignee null.
            Assert.Equal(new long?[] { officer, null }, UsingDbContext(c => c.Customers.OrderBy(x => x.BusinessName).Select(x => x.AssignedUserId).ToArray()));
        }
    }
}
