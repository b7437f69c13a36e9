/*
 * Drives the person side of the people application service against the test database. Each test
 * seeds rows with Add, calls the service through Call, and checks the outcome through service
 * reads and direct UsingDbContext queries. The first scenario carries one person id through every
 * step: create, update, edit view, viewer, list, lookup by identification, soft delete and
 * recovery. Each of those steps depends on the state the previous one left. The other tests cover
 * a required form answer that is missing, isolation between tenants on edit and delete, the
 * activity sub-list with its principal flag, and the round trip of the people settings.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Domain.Entities;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Settings;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    public class PeoplePersonTests : PeopleAppServiceTestBase
    {
        /// <summary>
        /// Seeds an active descriptive row for the current tenant and returns its id. The partition
        /// key groups entries such as genres, countries or activities, whose names the service
        /// later shows in place of the ids.
        /// </summary>
        private long AddDescriptive(string partitionKey, string code, string name)
        {
            return Add(new Descriptive { TenantId = TenantId, PartitionKey = partitionKey, Code = code, Name = name, IsActive = true });
        }

        [Fact]
        public async Task A_person_is_stored_edited_shown_listed_found_deleted_and_recovered()
        {
            // The identification type, genre and nationality are seeded first because the edit
            // view and the viewer resolve these ids to "DNI", "Femenino" and "Peruana". Without
            // these rows those description fields would have nothing to show.
            var dni = Add(new IdentificationType { TenantId = TenantId, Name = "DNI" });
            var genre = AddDescriptive("Genre", "F", "Femenino");
            var peru = AddDescriptive("Country", "PER", "Peruana");
            var input = new PersonEditInput { CompanyId = TenantId, PersonType = "0", TipoDocumentoIdentidadId = dni, DocumentNumber = "30111", FirstNames = "Ana", DynamicFormData = Form(("FirstName", "Ana")) };
            // The input has no Id, so this call creates the person. The returned id is kept and
            // used by every later step.
            var id = (await Call(s => s.CreateOrUpdatePerson(input))).Id.Value;
            input.FirstNames = "Ana Maria";
            // The update replaces the whole form data, so the genre id, nationality id and email
            // must all be in this form for the edit view and the viewer to show them.
            input.DynamicFormData = Form(("FirstName", "Ana Maria"), ("Genre", genre.ToString()), ("Nationality", peru.ToString()), ("Email", "ana@t.local"));
            // Getting the same id back checks that the second call updated the existing person
            // instead of adding another one.
            Assert.Equal(id, (await Call(s => s.CreateOrUpdatePerson(input))).Id);
            // Linking a customer row to the person makes the viewer report IsCustomer as true,
            // while IsSupplier stays false.
            Add(new Customer { TenantId = TenantId, PersonId = id, PersonIdTenantId = TenantId, LegalIdentityName = "Perez SA" });

            var edit = await Call(s => s.GetPersonForEdit(new EntityDto<long>(id)));
            Assert.Equal(("Ana Maria", "Femenino", "Peruana"), (edit.Person.FirstNames, edit.PersonIndividual.GenreDescription, edit.PersonIndividual.Nationality));
            Assert.Equal("30111", (await Call(s => s.GetPerson2(id))).DocumentNumber);
            var viewer = await Call(s => s.GetPersonViewer(id));
            Assert.Equal(("ana@t.local", "DNI", true, false, "Femenino", "Peruana"), (viewer.Email, viewer.IdentificationName, viewer.IsCustomer, viewer.IsSupplier, viewer.GenreName, viewer.BirthNationalityName));
            // The search text "Ana" matches the updated first names "Ana Maria". Assert.Single
            // also checks that no other person is listed.
            var listed = await Call(s => s.GetExternalPersonForUIList(new PersonListInput { SearchText = "Ana", MaxResultCount = 10 }));
            Assert.Equal(id, Assert.Single(listed.Items).Id);
            // The lookup gets only form answers and a person type, with no document number, and
            // must still resolve to the same person.
            var found = await Call(s => s.FindPersonByIdentification(new FindPersonInput { PersonType = "0", DynamicFormData = Form(("FirstName", "Ana Maria"), ("CustomerCountry", "PE")) }));
            Assert.Equal(id, found.Id);

            await Call(s => s.DeletePerson(new EntityDto<long>(id)));
            // Once the person is soft-deleted, GetPerson2 returns null instead of the row.
            Assert.Null(await Call(s => s.GetPerson2(id)));
            // An EntityIdTenantId row holding the person's id and tenant is seeded before
            // recovery. The recovered person must be readable again afterwards.
            Add(new EntityIdTenantId { Id = id, TenantId = TenantId });
            await Call(s => s.RecoverDeletedPerson(new EntityDto<long>(id)));
            Assert.NotNull(await Call(s => s.GetPerson2(id)));
        }

        [Fact]
        public async Task A_new_person_whose_form_lacks_a_required_answer_is_refused()
        {
            // The active, in-use person form marks the Genre control as required. The input
            // answers only FirstName, so creation has to fail with a user-friendly exception.
            Add(new DynamicFormConfig { TenantId = TenantId, EntityName = EntityNames.Person, InUse = true, IsActive = true, Controls = { new DynFormControl { ID = "c1", Name = "Genre", Required = new DynFormControlState { IsActive = true } } } });
            var input = new PersonEditInput { PersonType = "0", FirstNames = "Ana", DynamicFormData = Form(("FirstName", "Ana")) };

            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.CreateOrUpdatePerson(input)));
        }

        [Fact]
        public async Task A_person_of_another_tenant_is_neither_edited_nor_deleted()
        {
            // TenantId + 1 puts the person in a tenant other than the caller's.
            var id = Add(new Person { TenantId = TenantId + 1, PersonType = "0", FirstNames = "Otro" });

            // Editing by id from the caller's tenant must report the entity as not found. For the
            // delete call, the test only requires that some exception is thrown.
            await Assert.ThrowsAsync<EntityNotFoundException>(() => Call(s => s.CreateOrUpdatePerson(new PersonEditInput { Id = id, FirstNames = "Cambiado" })));
            await Assert.ThrowsAnyAsync<System.Exception>(() => Call(s => s.DeletePerson(new EntityDto<long>(id))));

            // Reads the row straight from the context to prove neither call changed it: the name
            // is still "Otro" and it is not marked deleted.
            var person = UsingDbContext(c => c.Persons.Single(p => p.Id == id));
            Assert.Equal(("Otro", false), (person.FirstNames, person.IsDeleted));
        }

        [Fact]
        public async Task Activities_are_added_listed_made_principal_deleted_recovered_and_removed()
        {
            var person = Add(new Person { TenantId = TenantId, PersonType = "0" });
            // The two activities are created in order, so sorting by id afterwards gives ids[0] as
            // Agricultura and ids[1] as Mineria.
            foreach (var activity in new[] { AddDescriptive("MainActivity", "A01", "Agricultura"), AddDescriptive("MainActivity", "B02", "Mineria") })
            {
                await Call(s => s.CreatePersonActividad(new PersonActividadEditInput { Actividad = new PersonActividadDto { PersonId = person, PersonTenantId = TenantId, DescriptiveId = activity } }));
            }

            var listInput = new PersonActividadListInput { PersonId = person, PersonIdTenantId = TenantId, MaxResultCount = 10 };
            var ids = (await Call(s => s.GetPersonActividadForList(listInput))).Items.OrderBy(a => a.Id).Select(a => a.Id).ToArray();
            Assert.Equal("Mineria", (await Call(s => s.GetPersonActividadForEdit(new EntityDto<long>(ids[1])))).DescriptiveDescription);
            // Marking ids[0] and then ids[1] as principal checks that the second call clears the
            // first. The stored flags end as false, true.
            await Call(s => s.SetPersonActividadAsPrincipal(new EntityDto<long>(ids[0])));
            await Call(s => s.SetPersonActividadAsPrincipal(new EntityDto<long>(ids[1])));
            Assert.Equal(new bool?[] { false, true }, UsingDbContext(c => c.PersonActividades.OrderBy(a => a.Id).Select(a => a.ActividadPrincipal).ToArray()));

            // A soft delete hides ids[0] from the list, leaving only Mineria.
            await Call(s => s.DeletePersonActividad(new EntityDto<long>(ids[0])));
            Assert.Equal("Mineria", Assert.Single((await Call(s => s.GetPersonActividadForList(listInput))).Items).DescriptiveDescription);
            await Call(s => s.RecoverPersonActividad(new EntityDto<long>(ids[0])));
            // Recovery brings ids[0] back, and the hard delete removes ids[1] completely. Even
            // with the query filters ignored, only one activity row remains.
            await Call(s => s.HardDeletePersonActividad(new EntityDto<long?>(ids[1])));
            Assert.Equal(ids[0], Assert.Single((await Call(s => s.GetPersonActividadForList(listInput))).Items).Id);
            Assert.Equal(1, UsingDbContext(c => c.PersonActividades.IgnoreQueryFilters().Count()));
        }

        [Fact]
        public async Task The_people_settings_are_stored_and_read_back()
        {
            var settings = await Call(s => s.GetPeopleSettings());
            // These are the defaults read before any change: sharing history is on, the supplier
            // sequence starts at "1", and codes are eight digits long.
            Assert.Equal(("true", "1", 8), (settings.SetShareHistoryOnCompaniesInTradeHistory, settings.Supplier_NextCode_From_Sequential, settings.Supplier_NextCode_From_SequentialNumberOfDigits));

            settings.SetShareHistoryOnCompaniesInTradeHistory = "false";
            // The feature list is sent with a space after the comma and comes back as
            // "DueDilligence,BankAccounts", so the stored form has no space.
            settings.SetSuppliersModuleFeatures = "DueDilligence, BankAccounts";
            settings.Supplier_NextCode_From_Sequential = "42";
            settings.CreateCustomerFromLdap = "true";
            await Call(s => s.UpdatePeopleSettings(settings));

            var read = await Call(s => s.GetPeopleSettings());
            // The customer sequence was never touched, so it must still read "1" after the update.
            Assert.Equal(("false", "DueDilligence,BankAccounts", "42", "true", "1"),
                (read.SetShareHistoryOnCompaniesInTradeHistory, read.SetSuppliersModuleFeatures, read.Supplier_NextCode_From_Sequential, read.CreateCustomerFromLdap, read.Customer_NextCode_From_Sequential));
        }
    }
}
