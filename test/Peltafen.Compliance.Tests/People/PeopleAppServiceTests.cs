/*
 * Runs the people application service against the test database for customers, customer documents,
 * KYC reports, addresses and identification types. Each test seeds rows with Add or UsingDbContext
 * and drives the service through Call, so every step runs in its own unit of work. It then reads
 * the stored rows back in a separate DbContext to check what was persisted. Events are caught by
 * registering list handlers on IEventBus before the calls that raise them. Queued background jobs
 * are taken from the job store and executed directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.DynamicEntityProperties;
using Abp.Events.Bus;
using Abp.Localization;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Events;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.People
{
    /// <summary>
    /// The tests rely on seed data in the session tenant: a branch with code 001 and a user named
    /// admin. Single fails if either is missing or duplicated.
    /// </summary>
    public class PeopleAppServiceTests : PeopleAppServiceTestBase
    {
        /// <summary>
        /// The tax id form value comes from the number, so 30111 gives 20-30111. Tests that need
        /// two persons pass a second number such as 30222, so document numbers stay distinct.
        /// </summary>
        private long AddPerson(string number = "30111")
        {
            return Add(new Person { TenantId = TenantId, CompanyId = TenantId, PersonType = "0", DocumentNumber = number, FirstNames = "Ana", Nationality = "Argentina", DynamicFormData = Form(("TaxIdNumber", "20-" + number)) });
        }

        /// <summary>
        /// The customer is created through the service, not seeded, so the service assigns its
        /// code. Id.Value assumes the service returned an id.
        /// </summary>
        private async Task<long> AddCustomer(long person)
        {
            var branch = UsingDbContext(c => c.Sucursales.Single(s => s.TenantId == TenantId && s.Code == "001").Id);
            return (await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { PersonId = person, PersonIdTenantId = TenantId, EbankAltaTenantId = TenantId, SucursalId = branch, RTN = "20-30111-5" }))).Id.Value;
        }

        [Fact]
        public async Task A_customer_takes_the_next_code_its_branch_assignee_and_kyc_and_is_deleted_and_recovered()
        {
            // The handler is registered before any customer exists, so the creation events land in
            // the list.
            var created = new List<CustomerCreatedEventData>();
            Resolve<IEventBus>().Register<CustomerCreatedEventData>(created.Add);
            var person = AddPerson();
            var kyc = Add(new CustomerKyc { TenantId = TenantId });

            // The first customer gets the KYC id but no branch. The asserts below still expect the
            // 001 branch, the admin user as assignee, and the KYC pointing back to the customer.
            var first = await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { PersonId = person, PersonIdTenantId = TenantId, EbankAltaTenantId = TenantId, CustomerKycId = kyc, RTN = "20-30111-5" }));
            var second = await AddCustomer(AddPerson("30222"));

            // One DbContext reads back five values: the first customer with its branch links, the
            // second customer's code, the admin id, the 001 branch id and the CustomerId now
            // stored on the KYC.
            var (customer, code2, assigned, branch, linked) = UsingDbContext(c => (c.Customers.Include(x => x.Sucursales).Single(x => x.Id == first.Id), c.Customers.Single(x => x.Id == second).Codigo,
                c.Users.Single(u => u.TenantId == TenantId && u.UserName == "admin").Id, c.Sucursales.Single(s => s.TenantId == TenantId && s.Code == "001").Id, c.CustomerKycs.Single(k => k.Id == kyc).CustomerId));
            // Codes are expected to be sequential and padded to eight digits: the first customer
            // gets 00000001 and the next gets 00000002.
            Assert.Equal(("00000001", "00000002", assigned, branch, first.Id), (customer.Codigo, code2, customer.AssignedUserId, customer.Sucursales.Single().SucursalId, linked));
            // The predicate skips the second customer's event, and exactly one event must name the
            // first customer.
            Assert.Equal(first.Id, Assert.Single(created, e => e.Customer.Id == first.Id).Customer.Id);
            Assert.True(UsingDbContext(c => c.Persons.Single(p => p.Id == person).IsCustomer));

            // Deletion is expected to be soft: the row stays with IsDeleted set, and the person's
            // IsCustomer flag is cleared.
            await Call(s => s.DeleteCustomer(new EntityDto<long>(first.Id.Value)));
            Assert.Equal((true, false), UsingDbContext(c => (c.Customers.Single(x => x.Id == first.Id).IsDeleted, c.Persons.Single(p => p.Id == person).IsCustomer)));
            await Call(s => s.RecoverDeletedCustomer(new EntityDto<long>(first.Id.Value)));
            Assert.False(UsingDbContext(c => c.Customers.Single(x => x.Id == first.Id).IsDeleted));
        }

        [Fact]
        public async Task A_customer_update_keeps_its_parent_list_and_tells_the_change_and_the_account_officer_is_changed()
        {
            // Registered before the update, so only events raised by the calls below are
            // collected.
            var changed = new List<CustomerChangedEventData>();
            Resolve<IEventBus>().Register<CustomerChangedEventData>(changed.Add);
            var person = AddPerson();
            var id = await AddCustomer(person);
            var officer = CreateUser("officer");
            // Every dynamic form config of the tenant is marked in use. The update can then attach
            // the Customer form, whose id is later expected in FormID.
            UsingDbContext(c => c.DynamicFormConfigs.Where(f => f.TenantId == TenantId).ExecuteUpdate(u => u.SetProperty(f => f.InUse, true)));

            // ParentListCode is sent with surrounding spaces, and the asserts expect it stored as
            // P1.
            await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { Id = id, PersonId = person, PersonIdTenantId = TenantId, ParentListCode = " P1 ", NotSetPersonTaxDataFlag = true }));
            await Call(s => s.UpdateCustomerOficialCuenta(new OficialCuentaChangeEditInput { TenantId = TenantId, Customer = new CustomerDto { Id = id }, OficialCuentaUserId = officer }));
            // Only AddCustomer has created a customer in this test, so the next sequential code is
            // expected to read 2.
            Assert.Equal("2", (await Call(s => s.GetPeopleSettings())).Customer_NextCode_From_Sequential);

            var customer = UsingDbContext(c => c.Customers.Single(x => x.Id == id));
            var form = UsingDbContext(c => c.DynamicFormConfigs.Single(f => f.TenantId == TenantId && f.EntityName == "Customer").Id);
            Assert.Equal(("P1", officer, form), (customer.DynamicFormData.GetStringValue("ParentListCode"), customer.AssignedUserId, customer.DynamicFormData.FormID));
            // Single runs over every collected event. So after both the update and the officer
            // change, exactly one CustomerChangedEventData is expected, and it carries the new
            // parent list code.
            Assert.Equal("P1", Assert.Single(changed).New.DynamicFormData.GetStringValue("ParentListCode"));
        }

        [Fact]
        public async Task Customer_documents_are_kept_edited_listed_by_customer_and_by_person_deleted_and_recovered()
        {
            var person = AddPerson();
            var customerId = await AddCustomer(person);
            // Links the person to the customer, which gives the person-based listing below
            // something to find.
            Add(new CustomerIpPerson { TenantId = TenantId, PersonId = person, CustomerIpId = customerId });
            var category = Add(new Descriptive { TenantId = TenantId, PartitionKey = "DocumentCategory", Code = "ID", Name = "Identidad", IsActive = true });
            // The document type hangs under a category descriptive. The listing is expected to
            // show the type's name as DocumentName and the category's name in ListValuesClient.
            var type = Add(new DefinedDocument { TenantId = TenantId, PartitionKey = "DefinedDocument", Code = "DNI", Name = "Documento de identidad", IsActive = true, ParentDescriptiveId = category });

            await Call(s => s.CreateOrUpdateCustomerDocument(new CustomerDocumentEditInput { Document = new CustomerDocument { CustomerId = customerId, DefinedDocumentId = type, FileName = "dni.pdf", FileToken = "t1", FileType = "application/pdf" } }));
            // Single holds because this is still the only document. The second one is added
            // afterwards.
            var document = UsingDbContext(c => c.CustomerDocuments.Single());
            // The stored entity is changed in memory and sent back with its Id, so the same call
            // that created the document now takes its update path.
            document.Comment = "vigente";
            // A document of another customer and person. It must stay out of the one-item lists
            // and out of the person count below.
            Add(new CustomerDocument { TenantId = TenantId, CustomerId = await AddCustomer(AddPerson("30222")), FileName = "otro.pdf" });
            await Call(s => s.CreateOrUpdateCustomerDocument(new CustomerDocumentEditInput { Id = document.Id, Document = document }));

            var edit = await Call(s => s.GetCustomerDocumentForEdit(new EntityDto<long>(document.Id)));
            // Types is expected to hold exactly one entry, the type seeded above.
            Assert.Equal(("DNI", "vigente", "dni.pdf", type), (edit.DefinedDocumentCode, edit.Comment, edit.File.FileName, Assert.Single(edit.Types).Id));
            Assert.Equal("t1", (await Call(s => s.GetCustomerDocumentFileDto(new EntityDto<long>(document.Id)))).FileToken);
            // The same input serves the customer listing, the person listing and the checks after
            // delete and recover.
            var listInput = new CustomerDocumentListInput { CustomerId = customerId, CustomerIdTenantId = TenantId, CustomerIpTeanantId = TenantId, HostPortalSource = (int)HostPortalSource.Operational };
            var listed = Assert.Single((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
            Assert.Equal(("Documento de identidad", "Identidad"), (listed.DocumentName, Assert.Single(listed.ListValuesClient).Name));
            // A TotalCount of 1 means the other person's document is not counted.
            Assert.Equal(1, (await Call(s => s.GetCustomerDocumentsForListFromPersonId(person, listInput))).TotalCount);

            // Deleting is expected to hide the document from the list, and recovering to bring
            // back exactly one item.
            await Call(s => s.DeleteCustomerDocument(new EntityDto<long>(document.Id)));
            Assert.Empty((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
            await Call(s => s.RecoverCustomerDocument(new EntityDto<long>(document.Id)));
            Assert.Single((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
        }

        [Fact]
        public async Task A_document_of_another_tenant_is_neither_found_nor_listed()
        {
            var customerId = await AddCustomer(AddPerson());
            // This row is stored under tenant TenantId + 1 but points at this tenant's customer.
            var other = Add(new CustomerDocument { TenantId = TenantId + 1, CustomerId = customerId, FileName = "otro.pdf", FileToken = "t2" });

            // The expected result is null, not an exception, for a document outside the session
            // tenant.
            Assert.Null(await Call(s => s.GetCustomerDocumentFileDto(new EntityDto<long>(other))));
            // The list stays empty even though CustomerIdTenantId names the document's tenant.
            Assert.Empty((await Call(s => s.GetCustomerDocumentsForList(new CustomerDocumentListInput { CustomerId = customerId, CustomerIdTenantId = TenantId + 1, CustomerIpTeanantId = TenantId }))).Items);
        }

        [Fact]
        public async Task A_customers_kyc_report_reaches_the_document_management_server_as_its_kyc_and_is_handed_back_as_that_pdf()
        {
            // These forwards apply to this test only. They come on top of the ones made by the
            // base class.
            StaticContainer.Forward(LocalIocManager, typeof(ISettingManager), typeof(ILocalizationManager), typeof(IRepository<DynamicFormConfig, long>));
            var person = AddPerson();
            var customerId = await AddCustomer(person);
            // An existing document, an address and an earlier KYC with a comment are seeded. The
            // comment text must later show up in the generated PDF.
            Add(new CustomerDocument { TenantId = TenantId, CustomerId = customerId, FileName = "dni.pdf" });
            Add(new Domicilio { TenantId = TenantId, PersonId = person, PersonTenantId = TenantId, City = "Lima" });
            var old = Add(new CustomerKyc { TenantId = TenantId, CustomerId = customerId });
            Add(new CommentAndStatusCustomerKyc { TenantId = TenantId, CustomerKycId = old, Comment = "Cliente verificado" });

            // A customer id that was never created (customerId + 100) must raise a
            // UserFriendlyException.
            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.GetCustomerKycReport(customerId + 100)));
            var report = await Call(s => s.GetCustomerKycReport(customerId));
            // The report file is passed back as the KYC document with CreateDocument set. The
            // asserts below expect this to queue a document-sender job and to make the PDF
            // retrievable.
            var id = await Call(s => s.CreateCustomerKyc(new CustomerKycEditInput
            {
                CustomerIdTenantId = TenantId,
                Kyc = new CustomerKyc { CustomerId = customerId, DynamicFormData = Form(("ClientType", "Regular")) },
                CreateDocument = true,
                CustomerKycDocModel = new CustomerKycDocModel { Documento = report }
            }));
            // A FileDto built only from a name and a content type must make the creation fail. Any
            // exception type passes.
            await Assert.ThrowsAnyAsync<Exception>(() => Call(s => s.CreateCustomerKyc(new CustomerKycEditInput
            {
                CustomerIdTenantId = TenantId,
                Kyc = new CustomerKyc { CustomerId = customerId },
                CreateDocument = true,
                CustomerKycDocModel = new CustomerKycDocModel { Documento = new FileDto("lost.pdf", "application/pdf") }
            })));
            // Exactly one waiting DMSFileSenderJob is expected, so the failed creation queued
            // none. Its stored JSON args are deserialized and the job is executed directly.
            var job = Assert.Single(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100), j => j.JobType.Contains(nameof(DMSFileSenderJob)));
            await Resolve<DMSFileSenderJob>().ExecuteAsync(JsonConvert.DeserializeObject<DMSFileSenderArgs>(job.JobArgs));

            // Exactly one KYC is expected in the list, and it must be the one just created.
            Assert.Equal(id, Assert.Single((await Call(s => s.GetCustomerKycForList(new CustomerKycListInput { CustomerIdTenantId = TenantId, CustomerId = customerId, PersonIdTenantId = TenantId, MaxResultCount = 10 }))).Items).Id);
            var file = await Call(s => s.GetCustomerKycDocument(id));
            // The file token is resolved through the temp file cache. Page one's raw content
            // stream is decoded as Latin-1, one char per byte, so drawn strings can be searched.
            var text = Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(Resolve<ITempFileCacheManager>().GetFile(file.FileToken)).GetPageContent(1));
            // Person data and the earlier KYC's comment must all appear on page one.
            Assert.All(new[] { "Ana", "30111", "Argentina", "Cliente verificado" }, t => Assert.Contains(t, text));
        }

        [Fact]
        public async Task Addresses_are_kept_edited_listed_made_main_deleted_recovered_and_removed()
        {
            var person = AddPerson();
            var customerId = await AddCustomer(person);
            var type = Add(new Descriptive { TenantId = TenantId, PartitionKey = "DomicilioType", Code = "REAL", Name = "Real", IsActive = true });
            // The main address travels in dynamic form data and is expected back in MainAddress on
            // the edit DTO.
            var address = new DomicilioDto { PersonId = person, PersonTenantId = TenantId, TenantId = TenantId, DomicilioTypeId = type, City = "Lima", DynamicFormData = Form(("MainAddress", "Av. Sol 1")) };

            await Call(s => s.CreateOrUpdateDomicilio(new DomicilioEditInput { Domicilio = address }));
            // Single works because this is the only address.
            var id = UsingDbContext(c => c.Domicilios.Single().Id);
            // The same DTO is sent again with the id and a new city, so the second call updates
            // the row instead of inserting one.
            address.City = "Cusco";
            await Call(s => s.CreateOrUpdateDomicilio(new DomicilioEditInput { Id = id, Domicilio = address }));

            var edit = await Call(s => s.GetDomicilioForEdit(new EntityDto<long>(id)));
            Assert.Equal(("Cusco", "Real", "Av. Sol 1"), (edit.City, edit.DomicilioTypeText, edit.MainAddress));
            var listInput = new DomicilioListInput { PersonId = person, PersonIdTenantId = TenantId };
            Assert.Equal("REAL", Assert.Single((await Call(s => s.GetDomiciliosForList(listInput))).Items).DomicilioTypeDto.Code);
            // Making the address principal is expected to set MainDomicilioId on the customer,
            // which is reached only through the person.
            await Call(s => s.SetAsPrincipal(new EntityDto<long>(id)));
            Assert.Equal(id, UsingDbContext(c => c.Customers.Single(x => x.Id == customerId).MainDomicilioId));

            await Call(s => s.DeleteDomicilio(new EntityDto<long>(id)));
            Assert.Empty((await Call(s => s.GetDomiciliosForList(listInput))).Items);
            await Call(s => s.RecoverDomicilio(new EntityDto<long>(id)));
            Assert.Single((await Call(s => s.GetDomiciliosForList(listInput))).Items);
            // IgnoreQueryFilters also brings back soft-deleted rows, so Any being false means the
            // row is physically gone.
            await Call(s => s.HardDeleteDomicilio(new EntityDto<long?>(id)));
            Assert.False(UsingDbContext(c => c.Domicilios.IgnoreQueryFilters().Any()));
        }

        [Fact]
        public async Task Identification_types_are_kept_edited_listed_deleted_and_restored()
        {
            // The type is created without an id and then found by its name, DNI.
            await Call(s => s.CreateOrUpdateIdentificationType(new IdentificationTypeEditInput { Name = "DNI", DataType = IdentificationDataType.Person, Order = 1 }));
            var id = UsingDbContext(c => c.IdentificationType.Single(t => t.Name == "DNI").Id);
            await Call(s => s.CreateOrUpdateIdentificationType(new IdentificationTypeEditInput { Id = id, Name = "D.N.I.", DataType = IdentificationDataType.Person, Order = 2 }));

            // GetIdentificationTypeForEdit is called once for each compared field.
            Assert.Equal(("D.N.I.", 2), ((await Call(s => s.GetIdentificationTypeForEdit(new EntityDto<long>(id)))).Name, (await Call(s => s.GetIdentificationTypeForEdit(new EntityDto<long>(id)))).Order));
            Assert.Contains((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
            // The list filtered by the Person data type must hold exactly this one type.
            Assert.Equal(id, Assert.Single((await Call(s => s.GetIdentificationTypesForUIList(new IdentificationTypeListInput { DataType = IdentificationDataType.Person }))).Items).Id);

            // Deleting must remove the type from GetIdentificationTypes, and restoring must bring
            // it back.
            await Call(s => s.DeleteIdentificationType(new EntityDto<long>(id)));
            Assert.DoesNotContain((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
            await Call(s => s.RestoreDeletedIdentificationType(new EntityDto<long>(id)));
            Assert.Contains((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
        }

        [Fact]
        public async Task An_identification_type_in_use_by_a_dynamic_property_is_not_deleted()
        {
            var id = Add(new IdentificationType { TenantId = TenantId, Name = "RUC" });
            // Builds the chain a dynamic property uses. A combobox property, its Person entity
            // property, a value on entity 1 holding the type id as text, and a property value
            // holding that value's id. Each SaveChanges supplies the id the next row needs.
            UsingDbContext(c =>
            {
                var property = c.DynamicProperties.Add(new DynamicProperty { TenantId = TenantId, PropertyName = "IdentificationType", InputType = "COMBOBOX" }).Entity;
                c.SaveChanges();
                var entityProperty = c.DynamicEntityProperties.Add(new DynamicEntityProperty { TenantId = TenantId, DynamicPropertyId = property.Id, EntityFullName = "Person" }).Entity;
                c.SaveChanges();
                var value = c.DynamicEntityPropertyValues.Add(new DynamicEntityPropertyValue { TenantId = TenantId, DynamicEntityPropertyId = entityProperty.Id, EntityId = "1", Value = id.ToString() }).Entity;
                c.SaveChanges();
                c.DynamicPropertyValues.Add(new DynamicPropertyValue { TenantId = TenantId, DynamicPropertyId = property.Id, Value = value.Id.ToString() });
                return c.SaveChanges();
            });

            // With the type referenced through that chain, deletion must be refused with a
            // UserFriendlyException.
            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.DeleteIdentificationType(new EntityDto<long>(id))));
        }
    }
}
