using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.Domain.Uow;
using Abp.DynamicEntityProperties;
using Abp.Events.Bus;
using Abp.Localization;
using Abp.Runtime.Session;
using Abp.UI;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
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
    public class PeopleAppServiceTests : ComplianceTestBase
    {
        private readonly PeopleAppService _service;
        private readonly int _tenantId;

        public PeopleAppServiceTests()
        {
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new Data.DataCaptureTests.HostEnvironment()));
            StaticContainer.Forward(LocalIocManager, typeof(IUnitOfWorkManager), typeof(IAbpSession), typeof(IBackgroundJobManager));
            _service = Resolve<PeopleAppService>();
            _tenantId = AbpSession.TenantId.Value;
        }

        /// <summary>
        /// Calls the service in a unit of work of its own, as a request of the host does.
        /// </summary>
        private async Task<T> Call<T>(Func<PeopleAppService, Task<T>> call)
        {
            using var uow = Resolve<IUnitOfWorkManager>().Begin();
            var result = await call(_service);
            await uow.CompleteAsync();
            return result;
        }

        private Task Call(Func<PeopleAppService, Task> call)
        {
            return Call(async s =>
            {
                await call(s);
                return 0;
            });
        }

        private long Add<T>(T entity) where T : Abp.Domain.Entities.IEntity<long>
        {
            return UsingDbContext(c =>
            {
                c.Add(entity);
                c.SaveChanges();
                return entity.Id;
            });
        }

        private static DynFormData Form(params (string Name, string Value)[] values)
        {
            var data = new DynFormData();
            foreach (var (name, value) in values)
            {
                data.SetStringValue(name, value);
            }

            return data;
        }

        private long AddPerson(string number = "30111")
        {
            return Add(new Person { TenantId = _tenantId, CompanyId = _tenantId, PersonType = "0", DocumentNumber = number, DynamicFormData = Form(("TaxIdNumber", "20-" + number)) });
        }

        private async Task<long> AddCustomer(long person)
        {
            var branch = UsingDbContext(c => c.Sucursales.Single(s => s.TenantId == _tenantId && s.Code == "001").Id);
            return (await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { PersonId = person, PersonIdTenantId = _tenantId, EbankAltaTenantId = _tenantId, SucursalId = branch, RTN = "20-30111-5" }))).Id.Value;
        }

        [Fact]
        public async Task A_customer_takes_the_next_code_its_branch_assignee_and_kyc_and_is_deleted_and_recovered()
        {
            var created = new List<CustomerCreatedEventData>();
            Resolve<IEventBus>().Register<CustomerCreatedEventData>(created.Add);
            var person = AddPerson();
            var kyc = Add(new CustomerKyc { TenantId = _tenantId });

            var first = await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { PersonId = person, PersonIdTenantId = _tenantId, EbankAltaTenantId = _tenantId, CustomerKycId = kyc, RTN = "20-30111-5" }));
            var second = await AddCustomer(AddPerson("30222"));

            var (customer, code2, assigned, branch, linked) = UsingDbContext(c => (c.Customers.Include(x => x.Sucursales).Single(x => x.Id == first.Id), c.Customers.Single(x => x.Id == second).Codigo,
                c.Users.Single(u => u.TenantId == _tenantId && u.UserName == "admin").Id, c.Sucursales.Single(s => s.TenantId == _tenantId && s.Code == "001").Id, c.CustomerKycs.Single(k => k.Id == kyc).CustomerId));
            Assert.Equal(("00000001", "00000002", assigned, branch, first.Id), (customer.Codigo, code2, customer.AssignedUserId, customer.Sucursales.Single().SucursalId, linked));
            Assert.Equal(first.Id, Assert.Single(created, e => e.Customer.Id == first.Id).Customer.Id);
            Assert.True(UsingDbContext(c => c.Persons.Single(p => p.Id == person).IsCustomer));

            await Call(s => s.DeleteCustomer(new EntityDto<long>(first.Id.Value)));
            Assert.Equal((true, false), UsingDbContext(c => (c.Customers.Single(x => x.Id == first.Id).IsDeleted, c.Persons.Single(p => p.Id == person).IsCustomer)));
            await Call(s => s.RecoverDeletedCustomer(new EntityDto<long>(first.Id.Value)));
            Assert.False(UsingDbContext(c => c.Customers.Single(x => x.Id == first.Id).IsDeleted));
        }

        [Fact]
        public async Task A_customer_update_keeps_its_parent_list_and_tells_the_change_and_the_account_officer_is_changed()
        {
            var changed = new List<CustomerChangedEventData>();
            Resolve<IEventBus>().Register<CustomerChangedEventData>(changed.Add);
            var person = AddPerson();
            var id = await AddCustomer(person);
            var officer = CreateUser("officer");

            await Call(s => s.CreateOrUpdateCustomer(new CustomerEditInput { Id = id, PersonId = person, PersonIdTenantId = _tenantId, ParentListCode = " P1 ", NotSetPersonTaxDataFlag = true }));
            await Call(s => s.UpdateCustomerOficialCuenta(new OficialCuentaChangeEditInput { TenantId = _tenantId, Customer = new CustomerDto { Id = id }, OficialCuentaUserId = officer }));

            var customer = UsingDbContext(c => c.Customers.Single(x => x.Id == id));
            Assert.Equal(("P1", officer), (customer.DynamicFormData.GetStringValue("ParentListCode"), customer.AssignedUserId));
            Assert.Equal("P1", Assert.Single(changed).New.DynamicFormData.GetStringValue("ParentListCode"));
        }

        [Fact]
        public async Task Customer_documents_are_kept_edited_listed_by_customer_and_by_person_deleted_and_recovered()
        {
            var person = AddPerson();
            var customerId = await AddCustomer(person);
            Add(new CustomerIpPerson { TenantId = _tenantId, PersonId = person, CustomerIpId = customerId });
            var category = Add(new Descriptive { TenantId = _tenantId, PartitionKey = "DocumentCategory", Code = "ID", Name = "Identidad", IsActive = true });
            var type = Add(new DefinedDocument { TenantId = _tenantId, PartitionKey = "DefinedDocument", Code = "DNI", Name = "Documento de identidad", IsActive = true, ParentDescriptiveId = category });

            await Call(s => s.CreateOrUpdateCustomerDocument(new CustomerDocumentEditInput { Document = new CustomerDocument { CustomerId = customerId, DefinedDocumentId = type, FileName = "dni.pdf", FileToken = "t1", FileType = "application/pdf" } }));
            var document = UsingDbContext(c => c.CustomerDocuments.Single());
            document.Comment = "vigente";
            await Call(s => s.CreateOrUpdateCustomerDocument(new CustomerDocumentEditInput { Id = document.Id, Document = document }));

            var edit = await Call(s => s.GetCustomerDocumentForEdit(new EntityDto<long>(document.Id)));
            Assert.Equal(("DNI", "vigente", "dni.pdf", type), (edit.DefinedDocumentCode, edit.Comment, edit.File.FileName, Assert.Single(edit.Types).Id));
            Assert.Equal("t1", (await Call(s => s.GetCustomerDocumentFileDto(new EntityDto<long>(document.Id)))).FileToken);
            var listInput = new CustomerDocumentListInput { CustomerId = customerId, CustomerIdTenantId = _tenantId, CustomerIpTeanantId = _tenantId, HostPortalSource = (int)HostPortalSource.Operational };
            var listed = Assert.Single((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
            Assert.Equal(("Documento de identidad", "Identidad"), (listed.DocumentName, Assert.Single(listed.ListValuesClient).Name));
            Assert.Equal(1, (await Call(s => s.GetCustomerDocumentsForListFromPersonId(person, listInput))).TotalCount);

            await Call(s => s.DeleteCustomerDocument(new EntityDto<long>(document.Id)));
            Assert.Empty((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
            await Call(s => s.RecoverCustomerDocument(new EntityDto<long>(document.Id)));
            Assert.Single((await Call(s => s.GetCustomerDocumentsForList(listInput))).Items);
        }

        [Fact]
        public async Task A_document_of_another_tenant_is_neither_found_nor_listed()
        {
            var customerId = await AddCustomer(AddPerson());
            var other = Add(new CustomerDocument { TenantId = _tenantId + 1, CustomerId = customerId, FileName = "otro.pdf", FileToken = "t2" });

            Assert.Null(await Call(s => s.GetCustomerDocumentFileDto(new EntityDto<long>(other))));
            Assert.Empty((await Call(s => s.GetCustomerDocumentsForList(new CustomerDocumentListInput { CustomerId = customerId, CustomerIdTenantId = _tenantId + 1, CustomerIpTeanantId = _tenantId }))).Items);
        }

        [Fact]
        public async Task A_kyc_document_reaches_the_document_management_server_and_is_handed_back_as_its_pdf()
        {
            StaticContainer.Forward(LocalIocManager, typeof(ISettingManager), typeof(ILocalizationManager));
            var customerId = await AddCustomer(AddPerson());
            var pdf = new CustomerKycDocBuilder().BuildDocument(new CustomerKycDocModel { Customer = new CustomerDto { TenantId = _tenantId, Name = "Ana", IdentificationType = "DNI", IdentificationNumber = "30111" }, CustomerDynamicFormView = new FormView() });
            Resolve<ITempFileCacheManager>().SetFile("kyc-token", pdf);

            var id = await Call(s => s.CreateCustomerKyc(new CustomerKycEditInput
            {
                CustomerIdTenantId = _tenantId,
                Kyc = new CustomerKyc { CustomerId = customerId, DynamicFormData = Form(("ClientType", "Regular")) },
                CreateDocument = true,
                CustomerKycDocModel = new CustomerKycDocModel { Documento = new FileDto { FileToken = "kyc-token", FileName = "kyc.pdf", FileType = "application/pdf" } }
            }));
            var job = Assert.Single(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100), j => j.JobType.Contains(nameof(DMSFileSenderJob)));
            await Resolve<DMSFileSenderJob>().ExecuteAsync(JsonConvert.DeserializeObject<DMSFileSenderArgs>(job.JobArgs));

            Assert.Equal(id, Assert.Single((await Call(s => s.GetCustomerKycForList(new CustomerKycListInput { CustomerIdTenantId = _tenantId, CustomerId = customerId, PersonIdTenantId = _tenantId, MaxResultCount = 10 }))).Items).Id);
            var file = await Call(s => s.GetCustomerKycDocument(id));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(Resolve<ITempFileCacheManager>().GetFile(file.FileToken), 0, 4));
        }

        [Fact]
        public async Task Addresses_are_kept_edited_listed_made_main_deleted_recovered_and_removed()
        {
            var person = AddPerson();
            var customerId = await AddCustomer(person);
            var type = Add(new Descriptive { TenantId = _tenantId, PartitionKey = "DomicilioType", Code = "REAL", Name = "Real", IsActive = true });
            var address = new DomicilioDto { PersonId = person, PersonTenantId = _tenantId, TenantId = _tenantId, DomicilioTypeId = type, City = "Lima", DynamicFormData = Form(("MainAddress", "Av. Sol 1")) };

            await Call(s => s.CreateOrUpdateDomicilio(new DomicilioEditInput { Domicilio = address }));
            var id = UsingDbContext(c => c.Domicilios.Single().Id);
            address.City = "Cusco";
            await Call(s => s.CreateOrUpdateDomicilio(new DomicilioEditInput { Id = id, Domicilio = address }));

            var edit = await Call(s => s.GetDomicilioForEdit(new EntityDto<long>(id)));
            Assert.Equal(("Cusco", "Real", "Av. Sol 1"), (edit.City, edit.DomicilioTypeText, edit.MainAddress));
            var listInput = new DomicilioListInput { PersonId = person, PersonIdTenantId = _tenantId };
            Assert.Equal("REAL", Assert.Single((await Call(s => s.GetDomiciliosForList(listInput))).Items).DomicilioTypeDto.Code);
            await Call(s => s.SetAsPrincipal(new EntityDto<long>(id)));
            Assert.Equal(id, UsingDbContext(c => c.Customers.Single(x => x.Id == customerId).MainDomicilioId));

            await Call(s => s.DeleteDomicilio(new EntityDto<long>(id)));
            Assert.Empty((await Call(s => s.GetDomiciliosForList(listInput))).Items);
            await Call(s => s.RecoverDomicilio(new EntityDto<long>(id)));
            Assert.Single((await Call(s => s.GetDomiciliosForList(listInput))).Items);
            await Call(s => s.HardDeleteDomicilio(new EntityDto<long?>(id)));
            Assert.False(UsingDbContext(c => c.Domicilios.IgnoreQueryFilters().Any()));
        }

        [Fact]
        public async Task Identification_types_are_kept_edited_listed_deleted_and_restored()
        {
            await Call(s => s.CreateOrUpdateIdentificationType(new IdentificationTypeEditInput { Name = "DNI", DataType = IdentificationDataType.Person, Order = 1 }));
            var id = UsingDbContext(c => c.IdentificationType.Single(t => t.Name == "DNI").Id);
            await Call(s => s.CreateOrUpdateIdentificationType(new IdentificationTypeEditInput { Id = id, Name = "D.N.I.", DataType = IdentificationDataType.Person, Order = 2 }));

            Assert.Equal(("D.N.I.", 2), ((await Call(s => s.GetIdentificationTypeForEdit(new EntityDto<long>(id)))).Name, (await Call(s => s.GetIdentificationTypeForEdit(new EntityDto<long>(id)))).Order));
            Assert.Contains((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
            Assert.Equal(id, Assert.Single((await Call(s => s.GetIdentificationTypesForUIList(new IdentificationTypeListInput { DataType = IdentificationDataType.Person }))).Items).Id);

            await Call(s => s.DeleteIdentificationType(new EntityDto<long>(id)));
            Assert.DoesNotContain((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
            await Call(s => s.RestoreDeletedIdentificationType(new EntityDto<long>(id)));
            Assert.Contains((await Call(s => s.GetIdentificationTypes())).Items, t => t.Id == id);
        }

        [Fact]
        public async Task An_identification_type_in_use_by_a_dynamic_property_is_not_deleted()
        {
            var id = Add(new IdentificationType { TenantId = _tenantId, Name = "RUC" });
            UsingDbContext(c =>
            {
                var property = c.DynamicProperties.Add(new DynamicProperty { TenantId = _tenantId, PropertyName = "IdentificationType", InputType = "COMBOBOX" }).Entity;
                c.SaveChanges();
                var entityProperty = c.DynamicEntityProperties.Add(new DynamicEntityProperty { TenantId = _tenantId, DynamicPropertyId = property.Id, EntityFullName = "Person" }).Entity;
                c.SaveChanges();
                var value = c.DynamicEntityPropertyValues.Add(new DynamicEntityPropertyValue { TenantId = _tenantId, DynamicEntityPropertyId = entityProperty.Id, EntityId = "1", Value = id.ToString() }).Entity;
                c.SaveChanges();
                c.DynamicPropertyValues.Add(new DynamicPropertyValue { TenantId = _tenantId, DynamicPropertyId = property.Id, Value = value.Id.ToString() });
                return c.SaveChanges();
            });

            await Assert.ThrowsAsync<UserFriendlyException>(() => Call(s => s.DeleteIdentificationType(new EntityDto<long>(id))));
        }
    }
}
