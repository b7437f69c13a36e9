/*
 * Application service that manages people records across tenants: persons, their customer and
 * supplier roles, addresses, activities, identification types, documents, bank accounts, KYC
 * records and people settings. Most endpoints derive the owning tenant from the entity id, then
 * either switch the unit of work to that tenant or pass it to tenant-aware repository overloads.
 * The customer and supplier create paths run in a fixed order: draw a code from a sequential
 * setting, attach the risk matrix and company branch, validate the dynamic form, insert, update
 * the person's tax data, and raise events on EventBus. Recover endpoints turn off the soft-delete
 * filter and clear IsDeleted. The ambient unit of work then saves that change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Extensions;
using Abp.Events.Bus;
using Abp.Linq.Extensions;
using Abp.MultiTenancy;
using Abp.UI;
using Abp.Webhooks;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

using Abp.AutoMapper;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People.Externals;
using Peltafen.Compliance.People.Events;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Parameterization.Geo;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Timing;
using Peltafen.Compliance.Domain.Entities;
using Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.Helpers;
using Peltafen.Compliance.Webhooks;
using Peltafen.Compliance.People.Settings;
using Peltafen.Compliance.Data.InfoServices;

namespace Peltafen.Compliance.People
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    [AbpAuthorize("People.Permissions", "People.Permissions.Suppliers.External")]
    public partial class PeopleAppService :
      ComplianceAppServiceBase,
      IPeopleAppService
    {
        /// <summary>
        /// Raises customer and supplier events after saves. It is public and settable so the
        /// container can fill it. It must be assigned before CreateOrUpdateCustomer,
        /// UpdateCustomerOficialCuenta or CreateOrUpdateSupplier runs, because they call Trigger on
        /// it directly.
        /// </summary>
        public IEventBus EventBus { get; set; }

        /// <summary>
        /// Only stores each injected dependency in the property the methods below read; no lookups
        /// happen at construction. The parameter custmerDocumentRepository feeds
        /// CustomerDocumentRepository, and supplieBankAccountRepository feeds
        /// SupplierBankAccountRepository.
        /// </summary>
        public PeopleAppService(
            IWebHostEnvironment hostingEnvironment,

            ITimeZoneService timeZoneService,

            IBinaryObjectManager binaryObjectManager,
            ITempFileCacheManager tempFileCacheManager,
            DynamicFormHelpers dynamicFormHelpers,
            RiskAssessmentJobLauncher riskAssessmentJobLauncher,
            IRepository<IdentificationType, long> identificationTypeRepository,
            IRepository<Person, long> personRepository,
            IRepository<Domicilio, long> domicilioRepository,
            IRepository<PersonActividad, long> personActividadRepository,

            IRepository<Peltafen.Compliance.People.Customers.Customer, long> customerRepository,
            IRepository<Peltafen.Compliance.People.Customers.CustomerDocument, long> custmerDocumentRepository,
            IRepository<Peltafen.Compliance.People.Customers.CustomerKyc, long> customerKycRepository,

            IRepository<Peltafen.Compliance.People.Suppliers.Supplier, long> supplierRepository,
            IRepository<Peltafen.Compliance.People.Suppliers.SupplierBankAccount, long> supplieBankAccountRepository,
            IRepository<Peltafen.Compliance.People.Suppliers.SupplierDocument, long> supplierDocumentRepository,
            IRepository<MatrixConfiguration, long> matrixConfigurationRepository,
            IRepository<UserRequestHistory, long> userRequestHistoryRepository

            )
        {
            TimeZoneService = timeZoneService;
            BinaryObjectManager = binaryObjectManager;
            TempFileCacheManager = tempFileCacheManager;
            DynamicFormHelpers = dynamicFormHelpers;
            RiskAssessmentJobLauncher = riskAssessmentJobLauncher;
            IdentificationTypeRepository = identificationTypeRepository;
            PersonRepository = personRepository;
            DomicilioRepository = domicilioRepository;
            PersonActividadRepository = personActividadRepository;
            CustomerRepository = customerRepository;
            CustomerDocumentRepository = custmerDocumentRepository;
            CustomerKycRepository = customerKycRepository;
            SupplierRepository = supplierRepository;
            SupplierBankAccountRepository = supplieBankAccountRepository;
            SupplierDocumentRepository = supplierDocumentRepository;
            MatrixConfigurationRepository = matrixConfigurationRepository;
            UserRequestHistoryRepository = userRequestHistoryRepository;
        }

        #region Customer CRUD

        /// <summary>
        /// Creates a customer when no row matches input.Id and otherwise updates the existing one.
        /// Either way it then writes the person's tax number, raises the created event for new rows
        /// and links an optional KYC record. PersonId and PersonIdTenantId must both have values,
        /// because .Value is read on them at once. The returned object is the input itself, which
        /// now carries the stored Id and, for new rows, the generated Codigo.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Edit")]
        [HttpPost]
        public async Task<CustomerDto> CreateOrUpdateCustomer(CustomerEditInput input)
        {
            // The person is fetched first because its form data decides which code sequence a new
            // customer uses. It also supplies the tax number that is copied into the input.
            var person = await PersonRepository.FirstOrDefaultAsync(x => x.TenantId == input.PersonIdTenantId.Value && x.Id == input.PersonId.Value);
            var personFormData = await DynamicFormHelpers.GetDynFormDataAsync(person);

            // The fiscal number always comes from the person's TaxIdNumber field and replaces
            // whatever the caller sent. The related-customer match in the update path therefore
            // compares stored values.
            input.PersonNumeroDocumentoFiscal = personFormData.GetStringValue("TaxIdNumber");

            // Only new customers, with Id null or 0, draw a code. A person whose
            // IdentificationType field equals "PSP" uses its own counter, and all other persons
            // share the Customer counter. Existing customers keep the Codigo that came in with the
            // input.
            if (personFormData.GetStringValue("IdentificationType") == "PSP" && input.Id.GetValueOrDefault() == 0)
            {
                // Worked example: if the setting holds "41", the customer gets the formatted form
                // of "41" and the setting is rewritten as "42". A setting that is not numeric
                // makes int.Parse throw, which aborts the whole call.
                var fromSecuentialIdText = await PersonPrefsService.GetSettings("CustomerPsp.NextCode.From.Sequential");
                input.Codigo = TelvavelSequenceGenerator.GetFormattedSequentialNumer(fromSecuentialIdText);
                await PersonPrefsService.UpdateSettings("CustomerPsp.NextCode.From.Sequential", (int.Parse(fromSecuentialIdText) + 1).ToString());
            }
            else if (input.Id.GetValueOrDefault() == 0)
            {
                var fromSecuentialIdText = await PersonPrefsService.GetSettings("Customer.NextCode.From.Sequential");
                input.Codigo = TelvavelSequenceGenerator.GetFormattedSequentialNumer(fromSecuentialIdText);
                await PersonPrefsService.UpdateSettings("Customer.NextCode.From.Sequential", (int.Parse(fromSecuentialIdText) + 1).ToString());
            }


            // Assigned on every branch. The insert path starts from EbankAltaTenantId and may
            // switch to the person's company tenant; the update path derives it from the customer
            // id. This is the tenant reported in both events.
            int tenantId;
            var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.Id == input.Id);
            // isNew is captured here because customer is reassigned below and input.Id is
            // overwritten after the insert.
            var isNew = customer == null;
            if (customer == null)
            {
                // Mapping from input builds the unsaved entity. MatrixConfigurationId then points
                // at the first configuration with UseProccessing set whose ExternalKey is the full
                // name of the Customer type. If no such configuration exists, the .Id access
                // throws and nothing is saved.
                customer = ObjectMapper.Map<Peltafen.Compliance.People.Customers.Customer>(input);
                //Esto es un puntero a la matrix de Risk
                customer.MatrixConfigurationId = (await MatrixConfigurationRepository.GetAll().FirstOrDefaultAsync(x => x.UseProccessing && x.ExternalKey == typeof(Customer).FullName)).Id;
                // Any existing value, false included, becomes true; a null IsFromIntranet stays
                // null.
                if (customer.IsFromIntranet.HasValue)
                {
                    customer.IsFromIntranet = true;
                }

                //Guardar fecha de Alta de EBank
                tenantId = input.EbankAltaTenantId;
                // The creation time of the tenant named by EbankAltaTenantId is stored as
                // FechaAltaEbank on the new customer.
                var tenant = await TenantManager.GetByIdAsync(tenantId);
                customer.FechaAltaEbank = tenant.CreationTime;
                #region Customer has to be assigned to the Sucursal Default of the Empresa where the Person is
                // The company and branch assignment runs only when the person's tenant id was
                // supplied and the person was found. Otherwise CompanyId, AssignedUserId and the
                // branch links stay as mapped from the input.
                if (input.PersonIdTenantId != null)
                {
                    if (person != null)
                    {
                        customer.CompanyId = person.CompanyId;
                        // The person's CompanyId is looked up among the tenants, so a company and
                        // its tenant share one id. A CompanyId with no matching tenant ends in
                        // errorPersonCompanyNotExist.
                        var tenantCompany = TenantManager.Tenants.FirstOrDefault(x => x.Id == person.CompanyId);
                        if (tenantCompany != null)
                        {
                            tenantId = tenantCompany.Id;
                            // The first user returned for the role string becomes AssignedUserId.
                            // If no such user exists, the whole create is refused before any
                            // insert.
                            var userListProcesingRequest = await UserManager.GetUsersInOrganizationUnitByRoleStringAsync("UserListProcessingRequest");
                            if (userListProcesingRequest.Count == 0)
                                throw new UserFriendlyException(string.Format(L("UsersNotFoundWithRole"), "UserListProcessingRequest"));

                            customer.AssignedUserId = userListProcesingRequest[0].Id;

                            long sucursalId = 0;
                            // The branch lookup runs inside the company's tenant because
                            // SucursalRepository reads the current tenant. The branch with Code
                            // "001" becomes the customer's only entry in Sucursales.
                            using (CurrentUnitOfWork.SetTenantId(tenantCompany.Id))
                            {
                                var sucursal = await SucursalRepository.FirstOrDefaultAsync(x => x.Code == "001");
                                if (sucursal != null)
                                {
                                    sucursalId = sucursal.Id;
                                    customer.Sucursales = new List<CustomersSucursal>();
                                    customer.Sucursales.Add(new CustomersSucursal()
                                    {
                                        SucursalId = sucursal.Id,
                                        CustomerId = customer.Id
                                    });
                                }
                                // A person who already has a SucursalId keeps it; only an empty
                                // value is filled. If no "001" branch was found, the value written
                                // is 0.
                                if (!person.SucursalId.HasValue)
                                {
                                    person.SucursalId = sucursalId;
                                    await PersonRepository.UpdateAsync(person);
                                }
                            }
                        }
                        else
                        {
                            throw new UserFriendlyException(L("errorPersonCompanyNotExist"));
                        }
                    }
                }
                #endregion

                // Basic validation for Forms
                var validateResult = await DynamicFormHelpers.ValidateDynamicFormAsync(customer);
                // Dynamic form validation runs after all defaults are applied and before the
                // insert, so a failing form leaves no customer row. The thrown exception carries
                // the per-field results built by BindInvalidErrors.
                if (!validateResult.success)
                    throw new UserFriendlyException(validateResult.validationError, validateResult.validationError, BindInvalidErrors(validateResult.validationResults));

                // After InsertAndGetIdAsync the customer has its Id, which is copied into input so
                // the created event and the returned input carry it. The IsCustomer flag is set on
                // the tracked person and saved with the unit of work.
                await CustomerRepository.InsertAndGetIdAsync(customer);
                // Setting Person IsCustomer Flag
                person.IsCustomer = true;

                // added for Tasks body information
                input.Id = customer.Id;
            }
            else
            {
                // In the update path the tenant for the changed event comes from the customer id
                // itself.
                tenantId = input.Id.Value.ToTenantId();
                CustomerDto dto;
                // dto captures the customer before any change. It becomes the old value in
                // CustomerChangedEventData, while the new value is mapped after the update.
                dto = ObjectMapper.Map<CustomerDto>(customer);
                // Find if exist Customer.Person in all companies
                var customerRelated = await CustomerRepository.FirstOrDefaultAsync(x => x.CompanyId != customer.CompanyId
                                                                                        && x.PersonType == customer.PersonType
                                                                                        && x.PersonNumeroDocumentoFiscal == customer.PersonNumeroDocumentoFiscal);

                // The stored form data is loaded into the entity and then overlaid with the
                // non-empty ParentListCode and ParentListValue from the input. No other input
                // field is mapped onto the entity in this branch.
                customer.DynamicFormData = await DynamicFormHelpers.GetDynFormDataAsync(customer);
                CreateCustomerEditValue(customer, input);

                // customerRelated is a customer of another company with the same PersonType and
                // PersonNumeroDocumentoFiscal. When one exists, both records receive the related
                // customer's company as Company and that company's DynFormData as their form data.
                // The related record is validated and updated first, so a validation failure there
                // stops the call before this customer is updated.
                if (customerRelated != null)
                {
                    var customerRelatedDynFormData = await DynamicFormHelpers.GetDynFormDataAsync<Peltafen.Compliance.People.Customers.Customer>(customerRelated);
                    customerRelatedDynFormData.SetStringValue("ClientType", customer.DynamicFormData.GetStringValue("ClientType"));
                    customer.Company = TenantManager.Tenants.FirstOrDefault(x => x.Id == customerRelated.CompanyId);
                    customer.DynamicFormData = customer.Company.DynFormData;
                    customerRelated.Company = customer.Company;
                    customerRelated.DynamicFormData = customer.Company.DynFormData;


                    var customerRelatedv = await DynamicFormHelpers.ValidateDynamicFormAsync(customerRelated);
                    if (!customerRelatedv.success)
                    {
                        throw new UserFriendlyException(customerRelatedv.validationError, customerRelatedv.validationError, BindInvalidErrors(customerRelatedv.validationResults));
                    }
                    await CustomerRepository.UpdateAsync(customerRelated);
                }


                // Validation runs on the form data as it was finally assigned above. A failure
                // throws before UpdateAsync, so this customer's update is not queued.
                var validateResult = await DynamicFormHelpers.ValidateDynamicFormAsync(customer);
                if (!validateResult.success)
                    throw new UserFriendlyException(validateResult.validationError, validateResult.validationError, BindInvalidErrors(validateResult.validationResults));

                await CustomerRepository.UpdateAsync(customer);
                // Setting Person IsCustomer Flag
                person.IsCustomer = true;

                #region Event Customer Changed
                // Raised only on update, after UpdateAsync. It carries the before snapshot and a
                // fresh mapping of the updated entity.
                EventBus.Trigger<CustomerChangedEventData>(
                     new CustomerChangedEventData(
                         tenantId
                         , dto
                         , ObjectMapper.Map<CustomerDto>(customer)));

                #endregion Event Customer Changed
            }

            // Setting Person FormData
            if (input.NotSetPersonTaxDataFlag == null || !input.NotSetPersonTaxDataFlag.Value)
            {
                // Runs for both new and existing customers unless NotSetPersonTaxDataFlag is true.
                // A null or empty RTN stores "No disponible"; an RTN of 12345 is stored as
                // "12345".
                var rsp = string.IsNullOrEmpty(input.RTN?.ToString()) ? "No disponible" : input.RTN.ToString();
                personFormData.SetStringValue("TaxIdNumber", rsp);
                person.MarkModified();
                await DynamicFormHelpers.SaveDynamicFormDataAsync(person, personFormData);
            }

            // Create Event CustomerCreated 
            if (isNew)
            {
                // CustomerCreatedEventData receives the whole input, so handlers see the new Id
                // and the Codigo set earlier in this call.
                input.Id = customer.Id;

                #region Event Customer Created
                EventBus.Trigger<CustomerCreatedEventData>(
                    new CustomerCreatedEventData(
                        tenantId
                        , input));
                #endregion Event Customer Created
            }

            // Asociar CustomerKyc al customer creado
            #region Asociar CustomerKyc al customer creado
            if (input.CustomerKycId.HasValue)
            {
                // The KYC record is looked up in the customer's tenant. An unknown CustomerKycId
                // is skipped silently rather than reported.
                var customerKyc = await CustomerKycRepository.FirstOrDefaultAsync(customer.ToTenantId(), x => x.Id == input.CustomerKycId.Value);
                if (customerKyc != null)
                {
                    customerKyc.CustomerId = customer.Id;
                    await CustomerKycRepository.UpdateAsync(tenantId: customer.ToTenantId(), customerKyc);
                }
            }
            #endregion Asociar CustomerKyc al customer creado

            // The input itself is returned, which means CustomerEditInput is assignable to
            // CustomerDto. Callers read the stored Id and the generated Codigo from it.
            return input;
        }

        /// <summary>
        /// Overlays the optional parent-list fields onto the customer's form data, creating an
        /// empty DynFormData when the customer has none. Values are trimmed, so ParentListCode " A1
        /// " is stored as "A1". Null or empty inputs leave the existing keys untouched, so this
        /// method never clears them.
        /// </summary>
        private void CreateCustomerEditValue(Peltafen.Compliance.People.Customers.Customer customer, CustomerEditInput input)
        {
            var DynamicFormData = customer.DynamicFormData ?? new DynFormData();
            if (!String.IsNullOrEmpty(input.ParentListCode))
            {
                DynamicFormData.SetStringValue("ParentListCode", input.ParentListCode.Trim());
            }

            if (!String.IsNullOrEmpty(input.ParentListValue))
            {
                DynamicFormData.SetStringValue("ParentListValue", input.ParentListValue.Trim());
            }

            customer.DynamicFormData = DynamicFormData;
        }

        /// <summary>
        /// Soft-deletes a customer in the tenant its id maps to. It clears the person's IsCustomer
        /// flag when no other customer row for that person remains. The customer and the person are
        /// read in the customer's tenant, while the sibling count runs in the person's tenant.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Edit")]
        [HttpPost]
        public async Task DeleteCustomer(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            Peltafen.Compliance.People.Customers.Customer customer;
            Person person;
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                customer = await CustomerRepository.FirstOrDefaultAsync(input.Id);
                person = await PersonRepository.FirstOrDefaultAsync(customer.PersonId.Value);
            }


            using (CurrentUnitOfWork.SetTenantId(customer.PersonIdTenantId.Value))
            {
                // The customer's own Id is excluded, so the count can run before the delete.
                // Example: for a person with customers 5 and 9, deleting 5 counts 1 and keeps
                // IsCustomer true. Deleting the last remaining customer counts 0 and clears the
                // flag.
                var count = await CustomerRepository.GetAll().Where(x => x.PersonId == customer.PersonId
                                                                   && x.PersonIdTenantId == customer.PersonIdTenantId)
                                                             .CountAsync(x => x.Id != customer.Id);

                if (count == 0)
                {
                    person.IsCustomer = false;
                }
            }



            // The delete is issued back in the customer's tenant. The IsCustomer change is saved
            // in the same unit of work.
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                await CustomerRepository.DeleteAsync(customer);
            }
        }

        /// <summary>
        /// Undeletes a customer inside its own unit of work with the soft-delete filter off, so
        /// deleted rows are visible. Before clearing IsDeleted it follows EntityIdTenantId rows to
        /// look for a record whose person is activated.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Edit")]
        [HttpPost]
        public async Task RecoverDeletedCustomer(EntityDto<long> input)
        {
            var tenantId = input.Id.ToTenantId();
            using (var uow = UnitOfWorkManager.Begin())
            {
                using (CurrentUnitOfWork.SetTenantId(tenantId))
                using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
                {
                    // Person is included because the activation check below reads it.
                    var customer = await CustomerRepository.GetAllIncluding(x => x.Person).FirstOrDefaultAsync(x => x.Id == input.Id);
                    // entityId starts as the requested id and may move to a person id during the
                    // walk.
                    var entityId = input.Id;

                    // While the linked person's ActivationFlag is null or false, the loop looks up
                    // the EntityIdTenantId row for entityId and reloads the customer with that id
                    // in the row's tenant. If the person is still inactive, entityId switches to
                    // the person's id. The loop stops when no mapping row exists, when the person
                    // is activated, or when entityId already equals the person's id. Trace: id 10
                    // with inactive person 7 maps to tenant 3, and customer 10 is reloaded there.
                    // Person 7 is still inactive, so entityId becomes 7 for the next pass.
                    while (!customer.Person.ActivationFlag.HasValue || !customer.Person.ActivationFlag.Value)
                    {
                        var entityIdTenantId = await EntityIdTenantIdRepository.FirstOrDefaultAsync(x => x.Id == entityId);
                        if (entityIdTenantId == null)
                        {
                            break;
                        }
                        tenantId = entityIdTenantId.TenantId;
                        // The nested tenant switch sits inside the disabled soft-delete filter, so
                        // the reload can also return deleted rows.
                        using (CurrentUnitOfWork.SetTenantId(tenantId))
                        {
                            customer = await CustomerRepository.GetAllIncluding(x => x.Person).FirstOrDefaultAsync(x => x.Id == entityId);
                        }
                        if (!customer.Person.ActivationFlag.HasValue || !customer.Person.ActivationFlag.Value)
                        {
                            if (entityId == customer.Person.Id)
                            {
                                break;
                            }
                            entityId = customer.Person.Id;
                        }
                    }

                    // IsDeleted is cleared on whichever customer the loop loaded last.
                    customer.IsDeleted = false;
                }
                // Completing the inner unit of work saves the change. If an exception escapes
                // before this line, nothing is committed.
                await uow.CompleteAsync();
            }
        }
        #endregion Customer CRUD

        #region Customer Read Methods

        /// <summary>
        /// Loads the customer in the given tenant and raises CustomerOficialCuentaChangedEventData
        /// with the whole input. The method writes no field itself, so the change is carried only
        /// by the event.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Edit")]
        [HttpPost]
        public async Task UpdateCustomerOficialCuenta(OficialCuentaChangeEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(input.TenantId))
            {
                var customer = await CustomerRepository.FirstOrDefaultAsync(input.Customer.Id.Value);
                // Event changed State
                EventBus.Trigger<CustomerOficialCuentaChangedEventData>(
                    new CustomerOficialCuentaChangedEventData(input.TenantId, input)
                );
            }
        }

        /// <summary>
        /// Follows the KYC record to its customer and then to the person, reading each in the
        /// tenant recorded on the previous record. It then loads the file named in the KYC form
        /// field KycFile as a member file of that person. The returned FileDto holds a temporary
        /// file token, not the stored bytes.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Kyc", "People.Permissions.Customers.Kyc.Edit")]
        [HttpGet]
        public async Task<FileDto> GetCustomerKycDocument(long customerKycId)
        {
            var kyc = await CustomerKycRepository.FirstOrDefaultAsync(x => x.Id == customerKycId);

            var cust = await CustomerRepository.FirstOrDefaultAsync(kyc.ToTenantId(), x => x.Id == kyc.CustomerId);

            var persona = await PersonRepository.FirstOrDefaultAsync(cust.PersonIdTenantId.Value, x => x.Id == cust.PersonId);

            var file = await DynamicFormHelpers.GetMemberFileDataAsync(persona, kyc.DynamicFormData.GetData<string>("KycFile"));

            return new FileDto()
            {
                FileToken = file.tempFileId,
                FileName = file.fileName,
                FileType = file.contentType
            };
        }

        #endregion Customer Read Methods

        #region CustomerDocument CRUD MEthods

        /// <summary>
        /// An Id of 0 inserts input.Document through InsertOrUpdateAndGetIdAsync, using the tenant
        /// derived from 0. Any other Id updates the document in the tenant derived from that Id.
        /// The document entity arrives ready-made in input.Document.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Documents.Edit")]
        [HttpPost]
        public async Task CreateOrUpdateCustomerDocument(CustomerDocumentEditInput input)
        {
            int tenantId = input.Id.ToTenantId();
            Peltafen.Compliance.People.Customers.Customer customer;
            if (input.Id == 0)
            {
                await CustomerDocumentRepository.InsertOrUpdateAndGetIdAsync(input.Document, tenantId);
                customer = await CustomerRepository.FirstOrDefaultAsync(input.Id);
            }
            else
            {
                await CustomerDocumentRepository.UpdateAsync(tenantId, input.Document);
                customer = await CustomerRepository.FirstOrDefaultAsync(input.Id);
            }
        }

        [AbpAuthorize("People.Permissions.Customers.Documents.Edit")]
        [HttpPost]
        public async Task DeleteCustomerDocument(EntityDto<long> input)
        {
            // The document is read and deleted in the tenant its id maps to.
            int tenantId = input.Id.ToTenantId();
            var document = await CustomerDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

            await CustomerDocumentRepository.DeleteAsync(tenantId, document);
            var customer = await CustomerRepository.FirstOrDefaultAsync(document.CustomerId);
        }

        // customer documents

        [HttpGet]
        public async Task<FileDto> GetCustomerDocumentFileDto(EntityDto<long> input)
        {
            // Returns null when the document is missing or lacks a file token or file name; see
            // GetFileDtoFromCustomerDocument.
            int tenantId = input.Id.ToTenantId();
            var document = await CustomerDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

            return GetFileDtoFromCustomerDocument(document);
        }

        /// <summary>
        /// Builds the edit view of a customer document. It combines the document left-joined with
        /// its defined document, the file data, and the document types allowed for the owning
        /// customer's CustomerType at low risk.
        /// </summary>
        [HttpGet]
        public async Task<CustomerDocumentEditDto> GetCustomerDocumentForEdit(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                // The left join keeps a document whose DefinedDocumentId matches no defined
                // document. In that case it is null, and the result's defined-document fields come
                // back null.
                var query = from doc in db.CustomerDocuments.Where(x => x.TenantId == input.Id.ToTenantId()
                                                                         && x.Id == input.Id)
                            join it in db.DefinedDocuments
                                on doc.DefinedDocumentId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };

                Peltafen.Compliance.People.Customers.CustomerDocument document;
                Descriptive descriptive;
                long descriptiveId;

                var query_res = await query.FirstOrDefaultAsync();
                if (query_res != null)
                {
                    descriptiveId = query_res.doc.DefinedDocumentId;
                    document = query_res.doc;
                    descriptive = query_res.it;
                }
                else
                {
                    // Fallback when the joined query finds nothing: a repository lookup in the
                    // id's tenant, with no defined document and a parent id of 0.
                    document = await CustomerDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);
                    descriptiveId = 0;
                    descriptive = null;
                }

                var result = ObjectMapper.Map<CustomerDocumentEditDto>(document);
                result.DefinedDocumentCode = descriptive?.Code;
                result.DefinedDocumentId = descriptive?.Id;
                result.DefinedDocumentText = descriptive?.Name;
                result.File = GetFileDtoFromCustomerDocument(document);
                var customer = await CustomerRepository.FirstOrDefaultAsync(document.CustomerId);
                var dynFormData = await DynamicFormHelpers.GetDynFormDataAsync(customer);
                // The parent descriptive of descriptiveId gives typeId. When there is no parent or
                // no match, typeId is 0, and that 0 is passed to GetRiskLevel as the type.
                var type = (from et in db.Descriptives.Where(x => x.Id == descriptiveId)
                            join it in db.Descriptives
                            on et.ParentDescriptiveId
                            equals it.Id
                            select new { it }).FirstOrDefault();

                var typeId = type != null ? type.it.Id : 0;
                // GetRiskLevel is always called with WsRiskLevel.Low and the customer's
                // CustomerType form value. Its result selects the types offered in result.Types.
                result.Types = await DefinedDocumentRepository.GetDocumentTypesAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low, customerType: dynFormData.GetData<string>("CustomerType"),typeId));
                return result;
            }
        }

        /// <summary>
        /// A FileDto is built only when FileToken and FileName are both non-empty. A null document
        /// or a missing token or name returns null, while FileType may still be empty.
        /// </summary>
        private FileDto GetFileDtoFromCustomerDocument(Peltafen.Compliance.People.Customers.CustomerDocument document)
        {
            if (string.IsNullOrEmpty(document?.FileToken) || string.IsNullOrEmpty(document?.FileName))
            {
                return null;
            }

            return new FileDto()
            {
                FileToken = document.FileToken,
                FileName = document.FileName,
                FileType = document.FileType
            };
        }

        /// <summary>
        /// Pages a customer's documents together with their defined documents. The descriptive
        /// values shown to the client depend on HostPortalSource. The Operational source asks
        /// GetRiskLevel with no customer type, and any other source uses the customer's
        /// CustomerType form value.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<CustomerDocumentDto>> GetCustomerDocumentsForList(CustomerDocumentListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                // Only documents of the requested customer and tenant pair are read, and
                // soft-deleted rows stay hidden by the default filter.
                var filteredLinks = CustomerDocumentRepository
                                        .GetAllIncluding(db, x => x.TenantId == input.CustomerIdTenantId
                                                              && x.CustomerId == input.CustomerId)
                                        .OrderByDescending(x => x.DocumentDate);

                var query = from doc in filteredLinks
                            join it in db.DefinedDocuments
                                on doc.DefinedDocumentId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };



                var defindedDocumentmap = await DefinedDocumentRepository.GetAll().ToListAsync();
                var customer = await CustomerRepository.FirstOrDefaultAsync(id: input.CustomerId.Value);
                // CustomerIpTeanantId must have a value because it is cast to int. It names the
                // tenant in which the customer's person is read.
                var person = await PersonRepository.FirstOrDefaultAsync((int)input.CustomerIpTeanantId, customer.PersonId);

                List<Descriptive> descriptiveList = null;

                if (input.HostPortalSource == (int)HostPortalSource.Operational)
                {
                    descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                        , customerType: null));
                }
                else
                {
                    var valueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync(customer);
                    descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                       , customerType: valueInDynamicForm.GetData<string>("CustomerType")));
                }



                // With a non-zero CalifiedTypeId, documents with no defined document are kept, and
                // all others must have that parent descriptive. Rows are then ordered by parent id
                // descending before paging. Documents with no defined document count as 0, so they
                // sort last.
                var filteredLinksQuery = query
                                           .WhereIf(input.CalifiedTypeId.HasValue && input.CalifiedTypeId.Value != 0, x => x.it == null || x.it.ParentDescriptiveId == input.CalifiedTypeId)
                                           .OrderByDescending(x => x.it == null ? 0 : x.it.ParentDescriptiveId)
                                           .PageBy(input);

                var currentPage = await filteredLinksQuery.ToListAsync();

                // Every row receives the same defined-document list and the same client
                // descriptive list. DocumentName falls back to "Generico" when the document has no
                // defined document.
                var linkDtos = currentPage.Select(x => new CustomerDocumentDto()
                {
                    Comment = x.doc.Comment,
                    CustomerId = x.doc.CustomerId,
                    DefinedDocumentId = x.doc.DefinedDocumentId,
                    DefinedDocumentText = x.doc.DefinedDocumentText,
                    DefinedDocumentIdCode = x.it == null ? null : x.it.Code,
                    DocumentDate = x.doc.DocumentDate,
                    DocumentEndDate = x.doc.DocumentEndDate,
                    FileName = x.doc.FileName,
                    FileToken = x.doc.FileToken,
                    FileType = x.doc.FileType,
                    Id = x.doc.Id,
                    VersionType = x.doc.VersionType,
                    Types = defindedDocumentmap,
                    valueInDynamicForm = DynamicFormHelpers.GetDynFormDataAsync(person).Result,
                    DocumentName = x.it == null ? "Generico" : x.it.Name,
                    ListValuesClient = descriptiveList
                }).ToList();

                return new PagedResultDto<CustomerDocumentDto>(
                           await query.CountAsync(),
                           linkDtos
                );
            }
        }

        /// <summary>
        /// Finds the document with the soft-delete filter off and clears IsDeleted. There is no
        /// explicit update call; the change is saved when the method's unit of work completes.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Documents.Edit")]
        [HttpPost]
        public async Task RecoverCustomerDocument(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var document = await CustomerDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

                document.IsDeleted = false;
            }
        }

        /// <summary>
        /// Collects document pages across every customer linked to the person through
        /// CustomerIpPeople. For each linked customer it builds the joined query, applies the
        /// HostPortalSource and CalifiedTypeId filters, orders and pages it, and appends that page
        /// to one list. The returned total is the length of that combined list.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<CustomerDocumentDto>> GetCustomerDocumentsForListFromPersonId(long personId, CustomerDocumentListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var queryC = from cip in db.CustomerIpPeople.Where(x => x.PersonId == personId)
                             join cu in db.Customers on cip.CustomerIpId.Value equals cu.Id
                             select new { customerId = cu.Id, customerIpTenantId = cu.TenantId };


                var customers = await queryC.ToListAsync().ConfigureAwait(true);
                // customerIds and customerTenantIds are parallel arrays: a customer's tenant sits
                // at the same index, which is found with Array.IndexOf.
                long[] customerIds = customers.Select(x => x.customerId).ToArray();
                int[] customerTenantIds = customers.Select(x => x.customerIpTenantId).ToArray();
                var result = new List<CustomerDocumentDto>();
                foreach (var id in customerIds)
                {
                    var filteredLinks = CustomerDocumentRepository
                                        .GetAllIncluding(db, x => x.TenantId == customerTenantIds[Array.IndexOf(customerIds, id)]
                                                         && x.CustomerId == id)
                                        .OrderByDescending(x => x.DocumentDate);

                    var query = from doc2 in filteredLinks
                                join it in db.DefinedDocuments
                                    on doc2.DefinedDocumentId
                                equals it.Id
                                into itLj
                                from it in itLj.DefaultIfEmpty()
                                select new { doc = doc2, it };

                    // These lookups use input.CustomerId and input.CustomerIpTeanantId rather than
                    // the loop's id, so they resolve the same customer and person on every pass.
                    var customer = await CustomerRepository.FirstOrDefaultAsync(id: input.CustomerId.Value);
                    var person = await PersonRepository.FirstOrDefaultAsync((int)input.CustomerIpTeanantId, customer.PersonId);
                    List<Descriptive> descriptiveList = new List<Descriptive>();
                    if (input.HostPortalSource == (int)HostPortalSource.Operational)
                    {
                        descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                            , customerType: null));

                    }
                    else
                    {
                        var valueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync(customer);
                        descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                           , customerType: valueInDynamicForm.GetData<string>("CustomerType")));
                    }

                    var defindedDocumentmap = await DefinedDocumentRepository.GetAll().ToListAsync();
                    // Operational requests keep rows of input.CustomerId in the tenant stored for
                    // it in the parallel arrays. Administrative requests keep rows of
                    // input.CustomerId in CustomerIpTeanantId whose EBankVisibilityLevel is
                    // Visible. Any other source applies neither filter.
                    var filteredLinksQuery = query.WhereIf(input.HostPortalSource == (int)HostPortalSource.Operational
                                   , x => x.doc.TenantId == customerTenantIds[Array.IndexOf(customerIds, input.CustomerId.Value)]
                                       && x.doc.CustomerId == input.CustomerId).WhereIf(input.HostPortalSource == (int)HostPortalSource.Administrative
                                                    , x => x.doc.TenantId == input.CustomerIpTeanantId
                                        && x.doc.CustomerId == input.CustomerId
                                        && x.doc.EBankVisibilityLevel == EBankVisibilityLevel.Visible)
                                       .WhereIf(input.CalifiedTypeId.HasValue && input.CalifiedTypeId.Value != 0, x => x.it == null || x.it.ParentDescriptiveId == input.CalifiedTypeId)
                                        .OrderByDescending(x => x.it == null ? 0 : x.it.ParentDescriptiveId)
                                        .PageBy(input);
                    var currentPage = await filteredLinksQuery.ToListAsync();
                    var linkDtos = currentPage.Select(x => new CustomerDocumentDto()
                    {
                        Comment = x.doc.Comment,
                        CustomerId = x.doc.CustomerId,
                        DefinedDocumentId = x.doc.DefinedDocumentId,
                        DefinedDocumentText = x.doc.DefinedDocumentText,
                        DefinedDocumentIdCode = x.it == null ? null : x.it.Code,
                        DocumentDate = x.doc.DocumentDate,
                        DocumentEndDate = x.doc.DocumentEndDate,
                        FileName = x.doc.FileName,
                        FileToken = x.doc.FileToken,
                        FileType = x.doc.FileType,
                        Id = x.doc.Id,
                        VersionType = x.doc.VersionType,
                        Types = defindedDocumentmap,
                        valueInDynamicForm = DynamicFormHelpers.GetDynFormDataAsync(person).Result,
                        DocumentName = x.it == null ? "Generico" : x.it.Name,
                        ListValuesClient = descriptiveList
                    }).ToList();
                    result.AddRange(linkDtos);
                }
                return new PagedResultDto<CustomerDocumentDto>(
                               result.Count,
                               result);
            }
        }
        #endregion CustomerDocument CRUD MEthods

        #region Domicilios Methods

        /// <summary>
        /// When input.Id is 0 a new address is inserted; otherwise input.Domicilio is copied onto
        /// the stored row in the id's tenant. After an insert, any customer or supplier whose
        /// MainDomicilioId equals the new id has the main-address worker run. The method returns
        /// the input's Domicilio object, not the stored entity.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task<DomicilioDto> CreateOrUpdateDomicilio(DomicilioEditInput input)
        {
            var result = input.Domicilio;
            // The tenant is derived from input.Id and is used only by the update branch.
            int tenantId = input.Id.ToTenantId();

            var person = await PersonRepository.FirstOrDefaultAsync(x => x.TenantId == input.Domicilio.PersonTenantId && x.Id == input.Domicilio.PersonId);
            Domicilio domicilio;
            if (input.Id == 0)
            {
                domicilio = ObjectMapper.Map<Domicilio>(input.Domicilio);
                // The insert must come first so that domicilio.Id holds the stored id used in the
                // MainDomicilioId lookups.
                await DomicilioRepository.InsertAndGetIdAsync(domicilio);
                var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == domicilio.Id);
                if (customer != null)
                {
                    // Worker exceptions are discarded, so a failing worker neither undoes nor
                    // reports the saved address.
                    try { await ExecuteMainDomicilioUpdatedWorker(customer, input.Domicilio.TenantId); } catch { }
                }
                var supplier = await SupplierRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == domicilio.Id);
                if (supplier != null)
                {
                    try { await ExecuteMainDomicilioUpdatedWorker(supplier, input.Domicilio.TenantId); } catch { }
                }
            }
            else
            {
                domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);
                // The stored id is written onto the input first, so mapping the input onto the
                // entity leaves the entity's Id unchanged.
                input.Domicilio.Id = domicilio.Id;
                ObjectMapper.Map(input.Domicilio, domicilio);
                await DomicilioRepository.UpdateAsync(tenantId, domicilio);
            }


            input.Id = 0;

            return result;
        }

        /// <summary>
        /// Soft-deletes the address in its id's tenant. It then runs the main-address worker, with
        /// a null tenant, for the customer and the supplier whose MainDomicilioId is this id.
        /// Worker failures are discarded.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task DeleteDomicilio(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            var domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);

            await DomicilioRepository.DeleteAsync(tenantId, domicilio);

            var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == input.Id);
            if (customer != null)
            {
                try { await ExecuteMainDomicilioUpdatedWorker(customer, null); } catch { }
            }
            var supplier = await SupplierRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == input.Id);
            if (supplier != null)
            {
                try { await ExecuteMainDomicilioUpdatedWorker(supplier, null); } catch { }
            }
        }
        /// <summary>
        /// Builds the edit view of an address: its type descriptive, coordinates and texts come
        /// from the address and its form data. The type fields are cleared when the address country
        /// differs from the tenant's Country value.
        /// </summary>
        [HttpGet]
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        public async Task<DomicilioEditDto> GetDomicilioForEdit(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var query = from doc in db.Domicilios.Where(x => x.TenantId == input.Id.ToTenantId()
                                                                 && x.Id == input.Id)
                            join it in db.Descriptives
                                on doc.DomicilioTypeId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc = doc, it = it };



                Domicilio domicilio;
                Descriptive descriptive;
                long descriptiveId;


                var query_res = await query.FirstOrDefaultAsync();
                if (query_res != null)
                {
                    descriptiveId = query_res.doc.DomicilioTypeId;
                    domicilio = query_res.doc;
                    descriptive = query_res.it;
                }
                else
                {
                    domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);
                    descriptiveId = 0;
                    descriptive = null;
                }

                var result = ObjectMapper.Map<DomicilioEditDto>(domicilio);
                result.DomicilyTypeCode = descriptive?.Code;
                result.DomicilioTypeId = descriptive?.Id;
                result.DomicilioTypeText = descriptive?.Name;
                var dynamicFormData = domicilio.DynamicFormData;
                // Missing coordinates default to "0", and 0 maps to null, so a coordinate of
                // exactly 0 also comes back null; "14.5" gives 14.5. double.Parse uses the current
                // culture and throws on text it cannot parse.
                result.LocationLat = double.Parse(dynamicFormData.GetStringValue("LocationLat", "0")) != 0 ? (Double?)double.Parse(dynamicFormData.GetStringValue("LocationLat", "0")) : null;
                result.LocationLng = double.Parse(dynamicFormData.GetStringValue("LocationLng", "0")) != 0 ? (Double?)double.Parse(dynamicFormData.GetStringValue("LocationLng", "0")) : null;
                result.MailAddress = dynamicFormData.GetStringValue("MailAddress", "");

                result.Codigo = descriptive?.Code;

                // Selects dynamic item values in the address's tenant whose entity property is
                // named Country in the id's tenant. Only the first of these values is compared
                // below.
                var valuesCountry = from dynItemValue in _dynamicItemValueRepository.GetAll().Where(x => x.TenantId == domicilio.ToTenantId())
                                    join dynProperty in _dynamicEntityPropertyRepository.GetAll().Where(x => x.DynamicProperty.PropertyName == "Country" && x.TenantId == tenantId) on dynItemValue.DynamicEntityPropertyId equals dynProperty.Id
                                    select dynItemValue;
                // The address's CCNcountry field is resolved to its combo value. When it resolves
                // and differs from that first Country value, Codigo and the type id and text are
                // cleared, while DomicilyTypeCode stays set.
                var valueCountry = await DynamicFormHelpers.ResolveComboItemValue(dynamicFormData.GetStringValue("CCNcountry"));

                if (valueCountry != null && valuesCountry.Select(x => x.Value).FirstOrDefault() != valueCountry)
                {
                    result.Codigo = null;
                    result.DomicilioTypeId = null;
                    result.DomicilioTypeText = null;
                }

                result.MainAddress = dynamicFormData.GetStringValue("MainAddress", "");
                result.Referencia = dynamicFormData.GetStringValue("Referencia", "");


                return result;
            }
        }

        /// <summary>
        /// Pages a person's addresses in the person's tenant, each with its type descriptive mapped
        /// into DomicilioTypeDto. The page is read first and the total is counted in a second
        /// query.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task<PagedResultDto<DomicilioDto>> GetDomiciliosForList(DomicilioListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var filteredLinks = DomicilioRepository
                    .GetAll()
                    .Where(x => x.TenantId == input.PersonIdTenantId
                             && x.PersonId == input.PersonId);

                var query = from doc in filteredLinks
                            join it in db.Descriptives
                                on doc.DomicilioTypeId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc = doc, it };

                var currentPage = await query.PageBy(input).ToArrayAsync();
                var totalCount = await query.CountAsync();
                return new PagedResultDto<DomicilioDto>(totalCount,
                    ObjectMapper.Map<List<DomicilioDto>>(currentPage.Select(
                        x =>
                        {
                            DomicilioDto dom = ObjectMapper.Map<DomicilioDto>(x.doc);
                            dom.DomicilioTypeDto = ObjectMapper.Map<DescriptiveDto>(x.it);
                            return dom;
                        }
                        ))
                    );
            }
        }

        /// <summary>
        /// Physically removes the address row instead of soft-deleting it, then sends the same
        /// worker notifications as DeleteDomicilio.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task HardDeleteDomicilio(EntityDto<long?> input)
        {
            int tenantId = input.Id.ToTenantId();
            var domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);

            await DomicilioRepository.HardDeleteAsync(tenantId, domicilio);

            var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == input.Id);
            if (customer != null)
            {
                try { await ExecuteMainDomicilioUpdatedWorker(customer, null); } catch { }
            }
            var supplier = await SupplierRepository.FirstOrDefaultAsync(x => x.MainDomicilioId == input.Id);
            if (supplier != null)
            {
                try { await ExecuteMainDomicilioUpdatedWorker(supplier, null); } catch { }
            }
        }

        /// <summary>
        /// Clears IsDeleted on the address, which is found with the soft-delete filter off. The
        /// change is saved when the unit of work completes.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task RecoverDomicilio(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);

                domicilio.IsDeleted = false;
            }
        }

        /// <summary>
        /// Makes this address the main one for the first customer and the first supplier that share
        /// its person and person tenant. The previous MainDomicilioId is simply overwritten. The
        /// worker runs with the address tenant, and its failures are discarded.
        /// </summary>
        [AbpAuthorize("People.Permissions.Domicilios.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task SetAsPrincipal(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            var domicilio = await DomicilioRepository.FirstOrDefaultAsync(tenantId, input.Id);

            var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.PersonId == domicilio.PersonId && x.PersonIdTenantId == domicilio.PersonTenantId);
            if (customer != null)
            {
                customer.MainDomicilioId = domicilio.Id;
                try { await ExecuteMainDomicilioUpdatedWorker(customer, tenantId); } catch { }
            }
            var supplier = await SupplierRepository.FirstOrDefaultAsync(x => x.PersonId == domicilio.PersonId && x.PersonIdTenantId == domicilio.PersonTenantId);
            if (supplier != null)
            {
                supplier.MainDomicilioId = domicilio.Id;
                try { await ExecuteMainDomicilioUpdatedWorker(supplier, tenantId); } catch { }
            }
        }
        #endregion Domicilios Methods

        #region IdentificationType

        /// <summary>
        /// result is mapped from the input before saving, so for a new type it carries no generated
        /// Id. The update branch maps onto the tracked entity, which is saved when the unit of work
        /// completes.
        /// </summary>
        [AbpAuthorize("People.Permissions.ManageIdentificationType")]
        [HttpPost]
        public async Task<IdentificationTypeDto> CreateOrUpdateIdentificationType(IdentificationTypeEditInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;

            var result = ObjectMapper.Map<IdentificationTypeDto>(input);

            if (input.Id.GetValueOrDefault() == 0)
            {
                var identificationType = ObjectMapper.Map<IdentificationType>(input);
                await IdentificationTypeRepository.InsertOrUpdateAndGetIdAsync(identificationType);
            }
            else
            {
                var identificationType = await IdentificationTypeRepository.FirstOrDefaultAsync(input.Id.Value);
                ObjectMapper.Map(input, identificationType);
            }


            // Clearing input.Id does not affect result, which was mapped earlier.
            input.Id = null;

            return result;
        }

        /// <summary>
        /// Refuses deletion while any dynamic item value reached from this tenant's dynamic
        /// property values holds the type's id as text. The join runs from entity property to
        /// property to property value to item value. It matches the property value's Value against
        /// the item value's Id as a string. The whole set is loaded before the in-memory check.
        /// Example: type 12 cannot be deleted while some item value has Value "12".
        /// </summary>
        [AbpAuthorize("People.Permissions.ManageIdentificationType")]
        [HttpPost]
        public async Task DeleteIdentificationType(EntityDto<long> input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            var identificationType = await IdentificationTypeRepository.FirstOrDefaultAsync(input.Id);

            var dta = (from dt in _dynamicEntityPropertyRepository.GetAll().Where(x => x.TenantId == tenantId)
                       join dt1 in _dynamicPropertyRepository.GetAll().Where(x => x.TenantId == tenantId) on dt.DynamicPropertyId equals dt1.Id
                       join dt2 in _dynamicPropertyValueRepository.GetAll().Where(x => x.TenantId == tenantId) on dt1.Id equals dt2.DynamicPropertyId
                       join dt3 in _dynamicItemValueRepository.GetAll().Where(x => x.TenantId == tenantId) on dt2.Value equals dt3.Id.ToString()
                       select dt3).ToArray();

            if (dta.Where(x => x.Value == identificationType.Id.ToString()).ToArray().Length == 0)
            {
                await IdentificationTypeRepository.DeleteAsync(identificationType);
            }
            else
            {
                throw new UserFriendlyException(L("CantDeleteIdentificationType"));
            }
        }

        [HttpGet]
        public async Task<IdentificationTypeEditInput> GetIdentificationTypeForEdit(EntityDto<long> input)
        {
            var result = await IdentificationTypeRepository.FirstOrDefaultAsync(input.Id);
            var identificationTypeEditInput = ObjectMapper.Map<IdentificationTypeEditInput>(result);


            return identificationTypeEditInput;
        }

        [HttpGet]
        public async Task<ListResultDto<IdentificationTypeDto>> GetIdentificationTypes()
        {
            // Returns every identification type of the current tenant, unpaged and unsorted.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var query = db.IdentificationType
                    .Where(x => x.TenantId == tenantId);
                return new ListResultDto<IdentificationTypeDto>(
                        await query.Select(x => ObjectMapper.Map<IdentificationTypeDto>(x)).ToListAsync()
                    );
            }
        }

        [HttpPost]
        public async Task<PagedResultDto<IdentificationTypeDto>> GetIdentificationTypesForUIList(IdentificationTypeListInput input)
        {
            // Pages the types of the current tenant with the requested DataType. The page is read
            // before the total count.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var filteredLinks = IdentificationTypeRepository
                    .GetAll()
                    .Where(x => x.TenantId == tenantId
                             && x.DataType == input.DataType);
                var query = from dg in filteredLinks
                            select new { dg };
                var currentPage = await query.PageBy(input).ToArrayAsync();
                var totalCount = await query.CountAsync();
                return new PagedResultDto<IdentificationTypeDto>(totalCount,
                    ObjectMapper.Map<List<IdentificationTypeDto>>(currentPage.Select(x => x.dg))
                    );
            }
        }

        /// <summary>
        /// Same undelete pattern as the other Recover methods: the filter is turned off, IsDeleted
        /// is cleared, and the unit of work saves the change.
        /// </summary>
        [AbpAuthorize("People.Permissions.ManageIdentificationType")]
        [HttpPost]
        public async Task RestoreDeletedIdentificationType(EntityDto<long> input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var identificationType = await IdentificationTypeRepository.FirstOrDefaultAsync(input.Id);

                identificationType.IsDeleted = false;
            }

        }

        #endregion IdentificationType

        #region People

        /// <summary>
        /// A null Id maps a new person. Otherwise the stored person is loaded with GetAsync, which
        /// throws when it is missing, and the input is mapped onto it. A validation failure throws
        /// before anything is saved, and the input is returned with the stored Id.
        /// </summary>
        [AbpAuthorize("People.Permissions.Edit")]
        [HttpPost]
        public async Task<PersonEditInput> CreateOrUpdatePerson(PersonEditInput input)
        {
            var person = input.Id == null ? ObjectMapper.Map<Person>(input) : ObjectMapper.Map(input, await PersonRepository.GetAsync(input.Id.Value));

            var validateResult = await DynamicFormHelpers.ValidateDynamicFormAsync(person);
            if (!validateResult.success)
                throw new UserFriendlyException(validateResult.validationError, validateResult.validationError, BindInvalidErrors(validateResult.validationResults));

            person.MarkModified();
            input.Id = await PersonRepository.InsertOrUpdateAndGetIdAsync(person);
            return input;
        }

        /// <summary>
        /// The person is looked up under the current tenant filter but deleted in the tenant its id
        /// maps to. The person's customer and supplier records are left as they are.
        /// </summary>
        [AbpAuthorize("People.Permissions.Edit")]
        [HttpPost]
        public async Task DeletePerson(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            var person = await PersonRepository.FirstOrDefaultAsync(x => x.Id == input.Id);
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                await PersonRepository.DeleteAsync(person);
            }
        }

        /// <summary>
        /// Undeletes a person using the same walk as RecoverDeletedCustomer, except that it checks
        /// and reloads the person itself. The person loaded last is the one whose IsDeleted is
        /// cleared.
        /// </summary>
        [AbpAuthorize("People.Permissions.Edit")]
        [HttpPost]
        public async Task RecoverDeletedPerson(EntityDto<long> input)
        {
            var tenantId = input.Id.ToTenantId();
            using (var uow = UnitOfWorkManager.Begin())
            {
                using (CurrentUnitOfWork.SetTenantId(tenantId))
                using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
                {
                    var person = await PersonRepository.FirstOrDefaultAsync(x => x.Id == input.Id);
                    var entityId = input.Id;
                    // Stops when no EntityIdTenantId row exists for entityId, when the person
                    // becomes activated, or when entityId already equals the reloaded person's id.
                    while (!person.ActivationFlag.HasValue || !person.ActivationFlag.Value)
                    {
                        var entityIdTenantId = await EntityIdTenantIdRepository.FirstOrDefaultAsync(x => x.Id == entityId);
                        if (entityIdTenantId == null)
                        {
                            break;
                        }
                        tenantId = entityIdTenantId.TenantId;
                        using (CurrentUnitOfWork.SetTenantId(tenantId))
                        {
                            person = await PersonRepository.FirstOrDefaultAsync(x => x.Id == entityId);
                        }
                        if (!person.ActivationFlag.HasValue || !person.ActivationFlag.Value)
                        {
                            if (entityId == person.Id)
                            {
                                break;
                            }
                            entityId = person.Id;
                        }
                    }
                    person.IsDeleted = false;
                }
                await uow.CompleteAsync();
            }
        }

        /// <summary>
        /// Builds the edit view of a person. It includes the person DTO, the tenant's person
        /// identification types ordered by Order, the company list, and the branch and company
        /// codes. It adds either individual or company details from the form data, depending on
        /// PersonType.
        /// </summary>
        [HttpGet]
        public async Task<PersonEditDto> GetPersonForEdit(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            var person = await PersonRepository.FirstOrDefaultAsync(tenantId, input.Id);

            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var identificationsTypes = await IdentificationTypeRepository
                    .GetAll().OrderBy(x => x.Order)
                    .Where(x => x.TenantId == tenantId && x.DataType == IdentificationDataType.Person)
                    .ToListAsync();
                var empresas = await CommonsAppService.GetEmpresasForSelect();
                var sucursal = await db.Sucursales.Where(x => x.Id == person.SucursalId).FirstOrDefaultAsync();
                var result = new PersonEditDto()
                {
                    Person = ObjectMapper.Map<PersonDto2>(person),
                    IdentificationTypes = identificationsTypes.ToList(),
                    Empresas = empresas.ToList(),
                };
                // SucursalCode is read only when the person has a SucursalId, and that branch must
                // then exist.
                if (person.SucursalId != null)
                {
                    result.Person.SucursalCode = sucursal.Code;
                }

                // CompanyCode is the person's CompanyId as text, read straight from the database
                // by the requested id.
                result.Person.CompanyCode = await db.Persons.Where(x => x.Id == input.Id).Select(x => x.CompanyId.ToString()).FirstOrDefaultAsync();
                // PersonType "0" selects the individual branch; any other value, null included, is
                // handled as a company.
                if (person.PersonType == "0")
                {
                    var valueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync(person);
                    // The four combo lookups start together and are awaited with Task.WhenAll.
                    // Each result may be null when its form field is empty or unknown, which is
                    // why the reads below use the null-conditional operator.
                    var birth = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("Nationality"));
                    var genre = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("Genre"));
                    var relationShip = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("ExternalRelationshipType"));
                    var residency = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("Residence"));
                    await Task.WhenAll(birth, genre, relationShip, residency);

                    result.PersonIndividual = new PersonIndividualDto()
                    {
                        BirthDate = valueInDynamicForm.GetData<DateTime>("BirthDate"),
                        ResidenceCountryName = residency.Result?.Description,
                        GenreId = genre.Result?.Id,
                        GenreDescription = genre.Result?.Description,
                        Nationality = birth.Result?.Description,
                        ExternalRelationshipType = relationShip.Result?.Description,
                        LastNames = valueInDynamicForm.GetData<string>("LastName"),
                        FirstNames = valueInDynamicForm.GetData<string>("FirstName"),
                        PersonCode = valueInDynamicForm.GetData<string>("PersonCode"),
                        SegundoApellido = valueInDynamicForm.GetStringValue("SegundoApellido")
                    };
                }
                else
                {
                    var valueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync<Person>(person);
                    var nationality = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("NationalityCompany"));
                    var residency = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("ResidenceCompany"));
                    var legalForm = DynamicFormHelpers.GetDynamicComboItemValueAsync(valueInDynamicForm.GetDataOrNull<long?>("LegalType"));
                    await Task.WhenAll(nationality, legalForm);

                    result.PersonCompany = new PersonCompanyDto()
                    {
                        LegalIdentityDate = valueInDynamicForm.GetData<DateTime>("LegalIdentityDate"),
                        NationalityCode = nationality.Result?.GetStringValue("Code"),
                        NationalityName = nationality.Result?.Description,
                        LegalType = legalForm.Result?.Description,
                        ResidenceCountryName = residency.Result?.Description,
                        LegalIdentityName = valueInDynamicForm.GetStringValue("LegalIdentityName"),
                        ComercialName = valueInDynamicForm.GetStringValue("ComercialName"),
                        LegalTypeCode = legalForm.Result?.GetStringValue("Code")
                    };
                }
                return result;
            }
        }


        /// <summary>
        /// Returns null instead of throwing when the id has no person in its tenant.
        /// </summary>
        [HttpGet]
        public async Task<PersonDto2> GetPerson2(long id)
        {
            int tenantId = id.ToTenantId();
            var person = await PersonRepository.FirstOrDefaultAsync(tenantId, id);
            return person == null ? null : ObjectMapper.Map<PersonDto2>(person);
        }

        /// <summary>
        /// Builds the read-only person view; an unknown id returns an empty PersonViewerDto.
        /// Individuals get nationality, genre and relationship names plus contact fields, and
        /// companies get legal type and contact fields. Customer, supplier and external details are
        /// then added by three information services running concurrently on the same result.
        /// </summary>
        [HttpGet]
        public async Task<PersonViewerDto> GetPersonViewer(long id)
        {
            int tenantId = id.ToTenantId();

            PersonViewerDto result = new PersonViewerDto();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var person = await PersonRepository.FirstOrDefaultAsync(tenantId, id);

                if (person == null) return result;

                var dynamicFormData = await DynamicFormHelpers.GetDynFormDataAsync(person);

                result.IsIndividual = person.PersonType == "0";
                if (result.IsIndividual)
                {
                    // Each combo field is resolved in two steps. ResolveComboItemValue turns the
                    // stored text into a combo value, and GetDynamicComboItemValueAsync loads its
                    // item. The item's Description is shown, or an empty string when no item is
                    // found.
                    var nc = await DynamicFormHelpers.ResolveComboItemValue(dynamicFormData.GetStringValue("Nationality"));
                    var gc = await DynamicFormHelpers.ResolveComboItemValue(dynamicFormData.GetStringValue("Genre"));
                    var rc = await DynamicFormHelpers.ResolveComboItemValue(dynamicFormData.GetStringValue("ExternalRelationshipType"));
                    var bn = await DynamicFormHelpers.GetDynamicComboItemValueAsync(nc);
                    var bg = await DynamicFormHelpers.GetDynamicComboItemValueAsync(gc);
                    var br = await DynamicFormHelpers.GetDynamicComboItemValueAsync(rc);
                    result.BirthNationalityName = bn != null ? bn.GetStringValue("Description") : string.Empty;
                    result.GenreName = bg != null ? bg.GetStringValue("Description") : string.Empty;
                    result.RelationshipName = br != null ? br.GetStringValue("Description") : string.Empty;
                    result.Phone = dynamicFormData.GetData<string>("MobilePhone");
                    result.Office = dynamicFormData.GetData<string>("BusinessPhoneNumber");
                    result.Email = dynamicFormData.GetData<string>("Email");
                }
                else
                {
                    var lc = await DynamicFormHelpers.ResolveComboItemValue(dynamicFormData.GetStringValue("LegalType"));

                    var bl = await DynamicFormHelpers.GetDynamicComboItemValueAsync(lc);
                    result.LegalTypeName = bl != null ? bl.GetStringValue("Description") : string.Empty;
                    result.CompanyEmail = dynamicFormData.GetData<string>("CompanyEmail");
                    result.CompanyPhone = dynamicFormData.GetData<string>("ContactPhone");
                    result.CompanyWebSite = dynamicFormData.GetData<string>("CompanyWebSite");
                }



                IPersonInformationService[] services = new IPersonInformationService[] {
                    new CustomerInformationService(CustomerRepository),
                    new SupplierInformationService(SupplierRepository),
                    new ExternalInformationService(db)
                };

                // All three services write into the same result instance, and their order of
                // completion is not fixed.
                await Task.WhenAll(services.Select(x => x.AddPersonInformationAsync(result, person)));
            }

            return result;
        }

        /// <summary>
        /// Pages the current tenant's persons that have at least one non-deleted customer, with one
        /// row per person and customer pair. Each row includes the customer's company when it
        /// exists. Most displayed fields come from the person and customer form data, and the
        /// latest deactivation notes are loaded row by row.
        /// </summary>
        [HttpPost]
        public async Task<FullPagedResultDto<ExternalPersonListViewDto>> GetExternalPersonForUIList(PersonListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var filteredLinks = PersonRepository
                    .GetAll()
                    .Where(x => x.TenantId == tenantId);

                // validDocuments is computed only for a non-empty SearchText together with one
                // specific HostPortalSource. It holds the ids of customers that have a final
                // Documentation document which is not deleted and whose end date is absent or not
                // yet past. When it is computed, only those customers are kept. The list is read
                // into memory before the main query runs.
                var validDocuments = input.SearchText.IsNullOrEmpty() || input.HostPortalSource != (int)HostPortalSource.PeltaFen ? null :
                                     CustomerDocumentRepository.GetAll()
                                                          .Where(
                                                                 x => x.VersionType == (int)DocumentVersionType.Final
                                                                  &&  x.DocumentType == (int)DocumentType.Documentation
                                                                  && (x.DocumentEndDate == null || x.DocumentEndDate >= DateTime.UtcNow)
                                                                  && !x.IsDeleted
                                                                ).Select(x => x.CustomerId).ToList();


                // CalculateListFilterPersonsFrom narrows the persons first, followed by the
                // optional ActivationFlag and PersonType filters. The customer join is an inner
                // join, so persons without customers never appear; the company join is a left
                // join.
                var query = from pers in CalculateListFilterPersonsFrom(filteredLinks, input.SearchText, input.EntityType)
                                                      .WhereIf(input.ActivationFlag.HasValue
                                                               , x => x.ActivationFlag == input.ActivationFlag
                                                       )
                                                      .WhereIf(input.PersonType != null
                                                               , x => x.PersonType == input.PersonType
                                                      )
                            join cus in CustomerRepository.GetAll() on pers.Id equals cus.PersonId
                            where !cus.IsDeleted
                            join com in db.Companys on cus.CompanyId equals com.Id
                            into tanLeftJoin
                            from com in tanLeftJoin.DefaultIfEmpty()

                            select new { pers,
                                         ctn = cus,
                                         cmp = com };


                var queryFilter = query;

                if (!input.SearchText.IsNullOrEmpty())
                {
                    // The trimmed SearchText must equal DocumentNumber, Aviso or DemoLogin, or be
                    // contained in a name, the company name, LegalIdentityName or ComercialName.
                    queryFilter = queryFilter.Where(x =>
                        x.pers.DocumentNumber == input.SearchText.Trim() ||
                        x.pers.Aviso == input.SearchText.Trim() ||
                        x.pers.DemoLogin == input.SearchText.Trim() ||
                        x.pers.LastNames.Contains(input.SearchText.Trim()) ||
                        x.pers.FirstNames.Contains(input.SearchText.Trim()) ||
                        x.cmp.Name.Contains(input.SearchText.Trim()) ||
                        x.ctn.LegalIdentityName.Contains(input.SearchText.Trim()) ||
                        x.ctn.ComercialName.Contains(input.SearchText.Trim())
                    );
                }
                if (validDocuments != null)
                {
                    queryFilter = queryFilter.Where(x => validDocuments.Contains(x.ctn.Id));
                }

                IList<ExternalPersonListViewDto> list = null;

                // The count runs on the filtered query before ordering and paging, so it is the
                // full number of matches.
                var count = await queryFilter.CountAsync();
                // Ordering by company type, company order and company name, then by customer id,
                // gives every row a fixed position, so pages do not overlap.
                var currentPage = await queryFilter
                    .OrderBy(x => x.cmp.CompanyType)
                    .ThenBy(x => x.cmp.Order)
                    .ThenBy(x => x.cmp.Name)
                    .ThenBy(x => x.ctn.Id)
                    .PageBy(input)
                    .ToListAsync();



                list = currentPage.Select(x =>
                {
                    // A person without a CompanyId reports CompanyIdForCos(). When there is no
                    // company row, the name falls back to PlatformConsts.COSName.
                    var m = new ExternalPersonListViewDto
                    {
                        Id = x.pers.Id,
                        TenantId = x.pers.ToTenantId(),
                        SearchCode = x.pers.DocumentNumber,
                        PersonType = x.pers.PersonType,
                        ActivationFlag = x.pers.ActivationFlag,
                        ActivationCode = x.pers.ActivationCode,
                        ActivationUpdatedTime = x.pers.ActivationUpdatedTime,
                        CompanyId = x.pers.CompanyId == null ? CompanyIdForCos() : x.pers.CompanyId,
                        CompanyName = x.cmp?.Name ?? Platform.PlatformConsts.COSName,
                    };
                    m.PersonDynFormData = x.pers.DynamicFormData;
                    m.CustomersDynFormData = x.ctn.DynamicFormData;


                    // These form-data reads overwrite SearchCode and the activation fields that
                    // were set from columns above, so the form values win.
                    m.SearchCode = m.PersonDynFormData.GetStringValue("PersonCode");
                    m.CommomPersonCode = m.PersonDynFormData.GetData<string>("CommomPersonCode");
                    m.LastName = m.PersonDynFormData.GetData<string>("LastName");
                    m.SegundoApellido = m.PersonDynFormData.GetData<string>("SegundoApellido");
                    m.FirstName = m.PersonDynFormData.GetData<string>("FirstName");

                    m.ActionMethod = m.PersonDynFormData.GetData<string>("ActionMethod");
                    m.ActivationFlag = m.PersonDynFormData.GetData<bool?>("ActivationFlag");
                    m.ActivationCode = m.PersonDynFormData.GetData<string>("ActivationCode");
                    m.ActivationUpdatedTime = m.PersonDynFormData.GetData<DateTime?>("ActivationUpdatedTime");
                    m.ActivatorUserId = m.PersonDynFormData.GetData<long?>("ActivatorUserId");
                    m.Aviso = m.PersonDynFormData.GetData<string>("Aviso");
                    m.Banned = m.PersonDynFormData.GetData<bool?>("Banned");
                    m.ComercialName = m.CustomersDynFormData.GetData<string>("ComercialName");
                    m.CompanyEmail = m.CustomersDynFormData.GetData<string>("CompanyEmail");
                    m.CompanyPhone = m.CustomersDynFormData.GetData<string>("ContactPhone");
                    m.CompanyWebSite = m.CustomersDynFormData.GetData<string>("CompanyWebSite");
                    m.DemoLogin = m.PersonDynFormData.GetData<string>("DemoLogin");

                    m.State = m.CustomersDynFormData.GetData<string>("EBankStatus");
                    m.FechaAltaEbank = m.CustomersDynFormData.GetData<DateTime?>("FechaAltaEbank");
                    m.FechaBajaEbank = m.CustomersDynFormData.GetData<DateTime?>("FechaBajaEbank");
                    

                    m.InnerCode = m.PersonDynFormData.GetData<string>("InnerCode");
                    m.IsCustomer = m.PersonDynFormData.GetData<bool?>("IsCustomer");
                    m.IsSupplier = m.PersonDynFormData.GetData<bool?>("IsSupplier");
                    m.LegalIdentityDate = m.CustomersDynFormData.GetData<DateTime?>("LegalIdentityDate");
                    m.LegalIdentityName = m.CustomersDynFormData.GetData<string>("LegalIdentityName");

                    return m;
                }).ToList();

                // Notes are fetched one row at a time after paging, with one awaited entity lookup
                // per row.
                foreach (var ent in list)
                {
                    ent.NotasDesactivacion = ExternalPersonsAppService.GetListPersonLastNotas((int)EventType.WsCustomer, await ent.GetEntity((int)EventType.WsCustomer,
                                                                                                         CustomerRepository,
                                                                                                         SupplierRepository),
                                                                                             SubjectNotasRepository,
                                                                                             StatusChangeRepository);

                }

                return new FullPagedResultDto<ExternalPersonListViewDto>(
                           count,
                           list
                );

            }
        }

        #endregion

        #region Shared custumers and supplier

        // shared methods

        [HttpPost]
        public async Task<PersonDto2> FindPersonByIdentification(FindPersonInput input)
        {
            // Returns the first person of the requested PersonType, with form data and no deleter,
            // whose form data MatchData the supplied data, or null if none match. CustomerCountry
            // is removed from the caller's form data before matching, so it never takes part and
            // is also gone from the input afterwards. All candidate persons are read into memory
            // first.
            var formData = input.DynamicFormData;

            bool exact = true;

            formData.RemoveData("CustomerCountry");

            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var persons = db.Persons
                .Where(x => x.SerializedDynFormData != null && x.PersonType == input.PersonType && x.DeleterUserId == null).ToList();

                return persons.FirstOrDefault(x => exact ? x.DynamicFormData.MatchData(formData) : x.DynamicFormData.MatchData(formData))?.MapPersonDto2(ObjectMapper);
            }
        }

        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        [HttpPost]
        public async Task CreatePersonActividad(PersonActividadEditInput input)
        {
            // Inserts the mapped activity as given. The principal flag is not checked or changed
            // here.
            await PersonActividadRepository.InsertAndGetIdAsync(ObjectMapper.Map<PersonActividad>(input.Actividad));
        }

        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        [HttpPost]
        public async Task DeletePersonActividad(EntityDto<long> input)
        {
            // The activity is read in the current tenant and deleted in the tenant its id maps to.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            int personTenantId = input.Id.ToTenantId();
            var actividad = await PersonActividadRepository.FirstOrDefaultAsync(tenantId, input.Id);
            var entityCustomer = await CustomerRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId);
            var entitySupplier = entityCustomer == null ? await SupplierRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId) : null;


            await PersonActividadRepository.DeleteAsync(personTenantId, actividad);

        }

        [HttpGet]
        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        public async Task<PersonActividadEditDto> GetPersonActividadForEdit(EntityDto<long> input)
        {
            // Reads an activity with its descriptive name when it belongs to a person of the
            // current tenant. Otherwise it falls back to a plain lookup in the id's tenant, which
            // returns no descriptive name.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            int actividadTenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var query = from doc in db.PersonActividades.Where(x => x.PersonTenantId == tenantId
                                                                         && x.Id == input.Id)
                            join it in db.Descriptives
                                on doc.DescriptiveId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };

                PersonActividad actividad;

                var query_res = await query.FirstOrDefaultAsync();
                if (query_res != null)
                {
                    actividad = query_res.doc;
                    var result = ObjectMapper.Map<PersonActividadEditDto>(actividad);
                    result.DescriptiveId = query_res.doc.DescriptiveId;
                    result.DescriptiveDescription = query_res.it == null ? null : query_res.it.Name;
                    return result;
                }
                actividad = await PersonActividadRepository.FirstOrDefaultAsync(actividadTenantId, input.Id);

                return ObjectMapper.Map<PersonActividadEditDto>(actividad);
            }

        }

        [HttpPost]
        public async Task<PagedResultDto<PersonActividadDto>> GetPersonActividadForList(PersonActividadListInput input)
        {
            // Pages a person's activities with their descriptive. The descriptive's id and name
            // are written onto each activity before mapping, and rows with no descriptive keep
            // their own values.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var person = await PersonRepository.FirstOrDefaultAsync(tenantId, input.PersonId);

                var filteredLinks = PersonActividadRepository
                    .GetAll()
                    .Where(x => x.PersonTenantId == input.PersonIdTenantId
                             && x.PersonId == input.PersonId);

                var query = from doc in filteredLinks
                            join it in db.Descriptives
                                on doc.DescriptiveId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };
                            var currentPage = await query.PageBy(input).ToArrayAsync();

                var totalCount = await query.CountAsync();
                return new PagedResultDto<PersonActividadDto>(totalCount,
                    ObjectMapper.Map<List<PersonActividadDto>>(currentPage.Select(x =>
                    {
                        if (x.it != null)
                        {
                            x.doc.DescriptiveId = x.it.Id;
                            x.doc.DescriptiveDescription = x.it.Name;
                        }
                        return x.doc;
                    }
                    ))
                    );
            }
        }


        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        [HttpPost]
        public async Task HardDeletePersonActividad(EntityDto<long?> input)
        {
            // Physically removes the activity, which is read in the current tenant, from the
            // tenant its id maps to.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            int personTenantId = input.Id.ToTenantId();
            var actividad = await PersonActividadRepository.FirstOrDefaultAsync(tenantId, input.Id);

            var entityCustomer = await CustomerRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId);
            var entitySupplier = entityCustomer == null ? await SupplierRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId) : null;
            await PersonActividadRepository.HardDeleteAsync(personTenantId, actividad);
        }
        [HttpPost]
        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        public async Task RecoverPersonActividad(EntityDto<long> input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            int actividadTenantId = input.Id.ToTenantId();
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var actividad = await PersonActividadRepository.FirstOrDefaultAsync(actividadTenantId, input.Id);

                actividad.IsDeleted = false;
            }

        }

        /// <summary>
        /// Makes one activity the principal one for its person. Any current principal of that
        /// person in the person's tenant is unset, the chosen activity is set, and the
        /// risk-assessment worker runs for the person's customer and supplier with their change
        /// keys.
        /// </summary>
        [AbpAuthorize("People.Permissions.PersonActividad.Edit")]
        [HttpPost]
        public async Task SetPersonActividadAsPrincipal(EntityDto<long> input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            int actividadTenantId = input.Id.ToTenantId();
            var actividad = await PersonActividadRepository.FirstOrDefaultAsync(actividadTenantId, input.Id);

            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                #region remover cualquier otra matrix configuration principal

                // SingleOrDefault expects at most one principal per person and throws if there are
                // several. If the chosen activity is already the principal one, it is found here,
                // unset, and then set again below.
                var contactoAnteriorPrincipal =
                    db.PersonActividades
                      .Where(x => x.IsDeleted == false
                               && x.TenantId == actividad.PersonTenantId
                               && x.PersonId == actividad.PersonId
                               && x.ActividadPrincipal == true)
                      .SingleOrDefault();

                if (contactoAnteriorPrincipal != null)
                {
                    contactoAnteriorPrincipal.ActividadPrincipal = false;
                    await PersonActividadRepository.UpdateAsync(tenantId, contactoAnteriorPrincipal);
                }
                #endregion remover cualquier otra matrix configuration principal
                actividad.ActividadPrincipal = true;
                await PersonActividadRepository.UpdateAsync(tenantId, actividad);
                var customer = await CustomerRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId);
                await ExecutePersonActividadCreatedOrUpdatedWorker(customer, actividad, new List<string>() { RiskAssessmentJobLauncher.CHANGE_eba_customer });
                var supplier = await SupplierRepository.FirstOrDefaultAsync(x => x.PersonId == actividad.PersonId);
                await ExecutePersonActividadCreatedOrUpdatedWorker(supplier, actividad, new List<string>() { RiskAssessmentJobLauncher.CHANGE_eba_supplier });

            }



        }
        #endregion People

        #region Suppliers CRUD
        /// <summary>
        /// Creates or updates a supplier much as CreateOrUpdateCustomer does, with some
        /// differences. The numbering choice uses the RegisterPspId combo, external users force
        /// EbankAltaTenantId to 1, and the branch comes from the person's own SucursalId. No
        /// changed event is raised on update. A logged-in user is required, since
        /// AbpSession.UserId.Value is read.
        /// </summary>
        [AbpAuthorize("People.Permissions.Suppliers.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task<Peltafen.Compliance.People.Suppliers.SupplierEditInput> CreateOrUpdateSupplier(Peltafen.Compliance.People.Suppliers.SupplierEditInput input)
        {
            var user = await UserManager.GetUserByIdAsync(AbpSession.UserId.Value);
            var person = await PersonRepository.FirstOrDefaultAsync(x => x.TenantId == input.PersonIdTenantId && x.Id == input.PersonId);
            var personFormData = await DynamicFormHelpers.GetDynFormDataAsync(person);
            var isExternalUser = user.UserType == UserType.ExternalTorlaBex;

            // Setting DocumentNumber for Person
            input.PersonNumeroDocumentoFiscal = personFormData.GetStringValue("TaxIdNumber");
            // Finds the first dynamic entity property named Code on IdentificationType and keeps
            // only its EntityFullName, which serves as the table for the combo lookup. If no such
            // property exists, the .EntityFullName access throws.
            var table = _dynamicEntityPropertyRepository.GetAll().Where(x => x.DynamicProperty.PropertyName == "Code" && x.EntityFullName == "IdentificationType").FirstOrDefault().EntityFullName;
            var cCNProvider = await DynamicFormHelpers.GetDynamicComboItemValueByTableAsync(table, input.RegisterPspId);
            // A non-zero RegisterPspId replaces the table-based result with a direct lookup of
            // that combo item.
            if (input.RegisterPspId != null && input.RegisterPspId.ToString() != "0")
            {
                cCNProvider = await DynamicFormHelpers.GetDynamicComboItemValueAsync(input.RegisterPspId);
            }
            // Only a null Id draws a code. A combo Code of "PSP" uses the SupplierPsp counter and
            // any other Code uses the Supplier counter. As for customers, each counter is read,
            // used and incremented by one.
            if ((cCNProvider.GetStringValue("Code") == "PSP") && input.Id == null)
            {
                var fromSecuentialIdText = await PersonPrefsService.GetSettings("SupplierPsp.NextCode.From.Sequential");
                input.Codigo = TelvavelSequenceGenerator.GetFormattedSequentialNumer(fromSecuentialIdText);
                await PersonPrefsService.UpdateSettings("SupplierPsp.NextCode.From.Sequential", (int.Parse(fromSecuentialIdText) + 1).ToString());
            }
            else if (input.Id == null)
            {
                var fromSecuentialIdText = await PersonPrefsService.GetSettings("Supplier.NextCode.From.Sequential");
                input.Codigo = TelvavelSequenceGenerator.GetFormattedSequentialNumer(fromSecuentialIdText);
                await PersonPrefsService.UpdateSettings("Supplier.NextCode.From.Sequential", (int.Parse(fromSecuentialIdText) + 1).ToString());
            }

            Peltafen.Compliance.People.Suppliers.Supplier supplier;
            var isNew = input.Id == null;
            // The default tenant comes from the id. The insert path replaces it with
            // EbankAltaTenantId and possibly the company tenant, and the update path recomputes it
            // from the id.
            var tenantId = input.Id.GetValueOrDefault().ToTenantId();
            if (input.Id.GetValueOrDefault() == 0)
            {
                supplier = ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.Supplier>(input);
                //Esto es un puntero a la matrix de Risk
                supplier.MatrixConfigurationId = (await MatrixConfigurationRepository.GetAll().FirstOrDefaultAsync(x => x.UseProccessing && x.ExternalKey == typeof(Supplier).FullName)).Id;
                // Any existing IsFromIntranet value becomes true, and a null value stays null.
                if (supplier.IsFromIntranet.HasValue)
                {
                    supplier.IsFromIntranet = true;
                }

                supplier.EbankAltaTenantId = isExternalUser ? 1 : supplier.EbankAltaTenantId;
                // EbankAltaTenantId must have a value here, since .Value is read.
                tenantId = supplier.EbankAltaTenantId.Value;

                #region set sucursal from Person
                // The person's current branch is loaded in the current tenant and reused below as
                // the supplier's only branch link.
                var sucursal = await SucursalRepository.FirstOrDefaultAsync(x => x.Id == person.SucursalId);
                if (!input.SucursalId.HasValue && person.SucursalId.HasValue)
                {
                    input.SucursalId = sucursal.Id;
                }
                #endregion set sucursal from Person   
                #region Supplier has to be assigned to the Sucursal Default of the Empresa where the Person is
                if (input.PersonIdTenantId != null)
                {
                    if (person != null)
                    {
                        supplier.CompanyId = person.CompanyId;
                        var tenantCompany = TenantManager.Tenants.FirstOrDefault(x => x.Id == person.CompanyId);
                        if (tenantCompany != null)
                        {
                            tenantId = tenantCompany.Id;
                            var userListProcesingRequest = await UserManager.GetUsersInOrganizationUnitByRoleStringAsync("UserListProcessingRequest");
                            if (userListProcesingRequest.Count == 0)
                                throw new UserFriendlyException(string.Format(L("UsersNotFoundWithRole"), "UserListProcessingRequest"));

                            supplier.AssignedUserId = userListProcesingRequest[0].Id;

                            long sucursalId = 0;
                            // When the person has no branch, no link is added and the person's
                            // SucursalId is set to 0.
                            if (sucursal != null)
                            {
                                sucursalId = sucursal.Id;
                                supplier.Sucursales = new List<SuppliersSucursal>();
                                supplier.Sucursales.Add(new SuppliersSucursal()
                                {
                                    SucursalId = sucursal.Id,
                                    SupplierId = supplier.Id
                                });
                            }

                            if (!person.SucursalId.HasValue)
                            {
                                person.SucursalId = sucursalId;
                                await PersonRepository.UpdateAsync(person);
                            }

                        }
                        else
                        {
                            throw new UserFriendlyException(L("errorPersonCompanyNotExist"));
                        }
                    }
                }
                #endregion

                // Basic validation for Forms
                var validateResult = await DynamicFormHelpers.ValidateDynamicFormAsync(supplier);
                if (!validateResult.success)
                    throw new UserFriendlyException(validateResult.validationError, validateResult.validationError, BindInvalidErrors(validateResult.validationResults));

                // After the insert, supplier.Id is available and is copied to input for the
                // created event and the KYC link.
                await SupplierRepository.InsertAndGetIdAsync(supplier);
                // Setting Person IsSupplier Flag
                person.IsSupplier = true;

                // added for Tasks body information
                input.Id = supplier.Id;
            }
            else
            {
                // In the update path only LastModifierUserId, EbankAltaTenantId and the form
                // overlays from CreateSupplierEditValue reach the stored supplier. No other input
                // field is mapped onto it.
                supplier = await SupplierRepository.FirstOrDefaultAsync(tenantId, input.Id.Value);
                supplier.LastModifierUserId = input.LastModifierUserId;
                supplier.EbankAltaTenantId = input.EbankAltaTenantId;

                tenantId = input.Id.Value.ToTenantId();
                // supplierRelated is a supplier of another company with the same PersonType and
                // fiscal number. When one is found, it receives the same audit fields and the
                // shared company form data, and it is validated and updated before this supplier.
                var supplierRelated = await SupplierRepository.FirstOrDefaultAsync(x => x.CompanyId != supplier.CompanyId
                                                                               && x.PersonType == supplier.PersonType
                                                                               && x.PersonNumeroDocumentoFiscal == supplier.PersonNumeroDocumentoFiscal);

                supplier.DynamicFormData = await DynamicFormHelpers.GetDynFormDataAsync(supplier);
                CreateSupplierEditValue(supplier, input);


                if (supplierRelated != null)
                {
                    supplierRelated.LastModifierUserId = input.LastModifierUserId;
                    supplierRelated.EbankAltaTenantId = input.EbankAltaTenantId;

                    var supplierRelatedDynFormData = await DynamicFormHelpers.GetDynFormDataAsync<Peltafen.Compliance.People.Suppliers.Supplier>(supplierRelated);
                    supplierRelatedDynFormData.SetStringValue("ClientType", supplier.DynamicFormData.GetStringValue("ClientType"));


                    supplier.Company = TenantManager.Tenants.FirstOrDefault(x => x.Id == supplierRelated.CompanyId);
                    supplier.DynamicFormData = supplier.Company.DynFormData;
                    supplierRelated.Company = supplier.Company;
                    supplierRelated.DynamicFormData = supplier.Company.DynFormData;

                    var supplierRelatedv = await DynamicFormHelpers.ValidateDynamicFormAsync(supplierRelated);
                    if (!supplierRelatedv.success)
                    {
                        throw new UserFriendlyException(supplierRelatedv.validationError, supplierRelatedv.validationError, BindInvalidErrors(supplierRelatedv.validationResults));
                    }
                    await SupplierRepository.UpdateAsync(supplierRelated);
                }

                var validateResult = await DynamicFormHelpers.ValidateDynamicFormAsync(supplier);
                if (!validateResult.success)
                    throw new UserFriendlyException(validateResult.validationError, validateResult.validationError, BindInvalidErrors(validateResult.validationResults));

                await SupplierRepository.UpdateAsync(supplier);
                // Setting Person IsSupplier Flag
                person.IsSupplier = true;
            }

            // Setting Person FormData
            if (input.NotSetPersonTaxDataFlag == null || !input.NotSetPersonTaxDataFlag.Value)
            {
                // Same tax-number rule as for customers: an empty RTN stores "No disponible",
                // unless NotSetPersonTaxDataFlag is true.
                var rsp = string.IsNullOrEmpty(input.RTN?.ToString()) ? "No disponible" : input.RTN.ToString();
                personFormData.SetStringValue("TaxIdNumber", rsp);
                await DynamicFormHelpers.SaveDynamicFormDataAsync(person, personFormData);
            }
            // Create Event SupplierCreated 
            if (isNew)
            {
                input.Id = supplier.Id;

                #region Event Supplier Created
                // For suppliers only creation raises an event, using the tenantId settled in the
                // insert path.
                EventBus.Trigger<SupplierCreatedEventData>(
                    new SupplierCreatedEventData(
                        tenantId
                        , input));
                #endregion Event Supplier Created
            }

            // Asociar SupplierKyc al supplier creado
            #region Asociar SupplierKyc al supplier creado
            if (input.CustomerKycId.HasValue)
            {
                // Links an existing KYC record to the supplier by setting its SupplierId. The
                // record is looked up in the supplier's tenant and skipped when absent.
                var customerKyc = await CustomerKycRepository.FirstOrDefaultAsync(supplier.ToTenantId(), x => x.Id == input.CustomerKycId.Value);
                if (customerKyc != null)
                {
                    customerKyc.SupplierId = supplier.Id;
                    await CustomerKycRepository.UpdateAsync(tenantId: supplier.ToTenantId(), customerKyc);
                }
            }
            #endregion Asociar SupplierKyc al supplier creado
            return input;
        }

        /// <summary>
        /// Works like CreateCustomerEditValue but also writes LegalTypeCode. Only non-empty values
        /// are trimmed and written.
        /// </summary>
        private void CreateSupplierEditValue(Peltafen.Compliance.People.Suppliers.Supplier supplier, Peltafen.Compliance.People.Suppliers.SupplierEditInput input)
        {
            var DynamicFormData = supplier.DynamicFormData ?? new DynFormData();

            if (!String.IsNullOrEmpty(input.ParentListCode))
            {
                DynamicFormData.SetStringValue("ParentListCode", input.ParentListCode.Trim());
            }

            if (!String.IsNullOrEmpty(input.ParentListValue))
            {
                DynamicFormData.SetStringValue("ParentListValue", input.ParentListValue.Trim());
            }

            if (!String.IsNullOrEmpty(input.LegalTypeCode))
            {
                DynamicFormData.SetStringValue("LegalTypeCode", input.LegalTypeCode.Trim());
            }

            supplier.DynamicFormData = DynamicFormData;
        }

        /// <summary>
        /// Soft-deletes the supplier in its id's tenant. It then clears the person's IsSupplier
        /// flag when no other supplier remains for the same person and person tenant; the count
        /// excludes this supplier's id.
        /// </summary>
        [AbpAuthorize("People.Permissions.Suppliers.Edit")]
        [HttpPost]
        public async Task DeleteSupplier(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            var supplier = await SupplierRepository.FirstOrDefaultAsync(tenantId, input.Id);
            await SupplierRepository.DeleteAsync(supplier);
            // The person is read under the current tenant, not the person tenant.
            var person = await PersonRepository.FirstOrDefaultAsync(supplier.PersonId.Value);

            using (CurrentUnitOfWork.SetTenantId(supplier.PersonIdTenantId.Value))
            {
                var count = await SupplierRepository.GetAll().Where(x => x.PersonId == supplier.PersonId
                                                                     && x.PersonIdTenantId == supplier.PersonIdTenantId)
                                                              .CountAsync(x => x.Id != supplier.Id);
                if (count == 0)
                {
                    person.IsSupplier = false;
                }
            }
        }

        /// <summary>
        /// Assembles the supplier detail view: associations, trade-history state, branch ids, the
        /// identification type name, the due-diligence screen, and whether the supplier can become
        /// a customer.
        /// </summary>
        [AbpAuthorize("People.Permissions.Suppliers", "People.Permissions.Suppliers.External")]
        [HttpGet]
        public async Task<Peltafen.Compliance.People.Suppliers.SupplierDto> GetSupplier(EntityDto<long> input)
        {
            int tenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                // Pairs the due-diligence processes of the id's tenant with this supplier's
                // trade-history rows where ProcessId equals SupplierId. Any match marks the files
                // as uploaded, and its approval state becomes TradeHistoryResult.
                var queryTrade = from dd in DueDilligenceProcessRepository.GetAll().Where(x => x.TenantId == tenantId)
                                 join sith in SupplierInTradeHistoryRepository
                                    .GetAll().Where(x => x.SupplierId == input.Id)
                                    on dd.ProcessId
                                    equals sith.SupplierId
                                 let queryTradeResult = dd.Result == DueDilligenceProcessResult.Approved
                                 let supplierId = dd.ProcessId
                                 let supplierTenantId = dd.TenantId

                                 select new { sith, dd, queryTradeResult, supplierId, supplierTenantId };

                var supplier = SupplierRepository.GetAll().FirstOrDefault(x => x.Id == input.Id);
                var eftResults = await queryTrade.FirstOrDefaultAsync();


                var dto = new SupplierDto
                {
                    Associations = await GetAssociatedSupplier(supplier),
                    AreFilesUploaded = eftResults == null ? false : true,
                    Supplier = ObjectMapper.Map<SupplierDto2>(supplier),
                    Id = supplier.Id,
                    TenantId = supplier.TenantId,
                    DynFormData = supplier.DynamicFormData,
                    IdAsentado = false

                };

                // Branch links are read in the supplier's tenant and returned as text ids.
                using (CurrentUnitOfWork.SetTenantId(tenantId))
                {
                    var suppliersSucursals = SuppliersSucursalRepository.GetAll().Where(x => x.SupplierId == input.Id).ToList();

                    dto.SupplierSucursalId = suppliersSucursals.Select(x => x.SucursalId.ToString()).ToArray();
                }

                var trade = await queryTrade.FirstOrDefaultAsync();
                if (trade != null) { dto.TradeHistoryResult = trade.queryTradeResult; }
                // GetPersonViewer supplies the identification type name of the supplier's person.
                var viewer = await GetPersonViewer(supplier.PersonId.Value);
                dto.IdentificationTypeName = viewer.IdentificationName;

                // GetDueDilligenceScreen returns a tuple and also calls back with its own tuple.
                // The callback fills dto's due-diligence fields from its Item1 to Item8. Items 5
                // to 11 of the returned tuple feed the screen template, the documents and the
                // enabled state below.
                var dueDilligenceScreen = await GetDueDilligenceScreen(
                    supplier: supplier,
                    associatedCustomersList: dto.Associations,
                    (ddT) =>
                    {
                        dto.DDPResult = ddT.Item1;
                        dto.DueDilligenceProcessId = ddT.Item2;
                        dto.DueDilligenceProcessTypes = ddT.Item3;
                        dto.DueDilligenceProcessStatus = ddT.Item4;
                        dto.DueDilligenceProcessProvider = ddT.Item5;
                        dto.DueDilligenceRequestDate = ddT.Item6;
                        dto.DueDiligenceRequestUserName = ddT.Item7;
                        dto.DueDilligenceIdAsentado = ddT.Item8;
                    });

                // Item11 maps each DDPCopyType to a resolved template, and a copy type missing
                // from it leaves that part null.
                dueDilligenceScreen.Item11.TryGetValue(DDPCopyType.NegationCopy, out var negationDocumentTypeTemplateWithResolvedDynamicValues);
                dueDilligenceScreen.Item11.TryGetValue(DDPCopyType.RegistrationCopy, out var registrationDocumentTypeTemplateWithResolvedDynamicValues);
                dueDilligenceScreen.Item11.TryGetValue(DDPCopyType.AcceptanceCopy, out var acceptanceDocumentTypeTemplateWithResolvedDynamicValues);


                var specificScreen = new DDPScreenResolvedTemplate(
                    partGeneral: dueDilligenceScreen.Item5,
                    partSusp: dueDilligenceScreen.Item6,
                    partNegation: negationDocumentTypeTemplateWithResolvedDynamicValues,
                    partRegister: registrationDocumentTypeTemplateWithResolvedDynamicValues,
                    partAcceptance: acceptanceDocumentTypeTemplateWithResolvedDynamicValues
                   );

                dto.DDPDocumentTypeTemplateListAndTexts = dueDilligenceScreen.Item10;
                dto.DDPScreen = ObjectMapper.Map<DDPScreenResolvedDto>(specificScreen);
                dto.DDPRiskDocuments = dueDilligenceScreen.Item8;
                dto.DDPEnabledState = dueDilligenceScreen.Item7;

                // The result of ExecuteConvertSupplierToCustomerWorker is stored as
                // IsConvertibleIntoCustomer.
                dto.IsConvertibleIntoCustomer = await ExecuteConvertSupplierToCustomerWorker(supplier);

                return dto;

            }
        }

        /// <summary>
        /// Pages the due-diligence processes of suppliers, one row per process. Persons come from
        /// CalculateListFilterPersonsFrom and must be in PersonIdTenantId, with the supplier in the
        /// same tenant. The creator user and the creator's profile picture are left-joined.
        /// </summary>
        [AbpAuthorize("People.Permissions.Suppliers.Edit")]
        [HttpPost]
        public async Task<PagedResultDto<SupplierDueDilligenceProcessDto>> GetSupplierDueDilligenceProcessForList(SupplierDueDilligenceProcessListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var filteredLinks = SupplierRepository
                    .GetAll()
                    .Include(x => x.DueDilligenceProcess)
                        .ThenInclude(x => x.CanceledByUser);

                // The profile picture is the binary object whose ObjectId is the creator user id
                // as text and whose ObjectName is "User". A person with no creator uses 0 as that
                // id.
                var query = from per in CalculateListFilterPersonsFrom(filteredLinks, input.SearchText)
                            join sup in filteredLinks on per.Id equals sup.PersonId
                            where per.TenantId == input.PersonIdTenantId && sup.TenantId == per.TenantId
                            from re in sup.DueDilligenceProcess

                            join user in db.Users on per.CreatorUserId equals user.Id
                            into per_user
                            from user in per_user.DefaultIfEmpty()

                            join tanLeftJoinBinObj in BinaryObjectRepository.GetAll()
                            on new { Id = (per.CreatorUserId ?? 0).ToString(), ObjectName = "User" }
                            equals new { Id = tanLeftJoinBinObj.ObjectId, tanLeftJoinBinObj.ObjectName }
                            into tanTable
                            from perCreatorUserBinaryObj in tanTable.DefaultIfEmpty()

                            select new { per, sup, re, userEmailAddress = user != null ? user.EmailAddress : null
                                , userProfilePictureId = perCreatorUserBinaryObj != null ? perCreatorUserBinaryObj.Id.ToString() : null, usrDynFormData = per.DynamicFormData
                            };

                // Optional filters keep persons at the requested risk level, taken from
                // PersonIdsOfRiskLevel, and suppliers with the requested DueDilligenceResult. Rows
                // are ordered by SupplierName before paging.
                var filteredLinksQuery = query
                                            .WhereIf(input.RiskLevel.HasValue, x => x.per != null && PersonIdsOfRiskLevel(input.RiskLevel.Value).Contains(x.per.Id))
                                            .WhereIf(input.DueDilligenceResult.HasValue, x => x.sup != null && x.sup.DueDilligenceResult == input.DueDilligenceResult)
                                            .OrderBy(x => x.sup.SupplierName)
                                            .PageBy(input);
                var currentPage = await filteredLinksQuery.ToListAsync();

                // PersonRiskLevel parses RiskUserLevel with a default of "0", and a non-numeric
                // stored value makes int.Parse throw. CustomerId carries the process's ProcessId.
                var linkDtos = filteredLinksQuery.Select(x => new SupplierDueDilligenceProcessDto
                {
                    AccountHolder = null,
                    AccountHolderEmail = null,
                    CanceledByUser = x.re.CanceledByUser != null ? new CanceledByUser()
                    {
                        Id = x.re.CanceledByUser.Id,
                        EmailAddress = x.re.CanceledByUser.EmailAddress
                    } : null,
                    CancelNotes = x.re.CancelNotes,
                    CreatorUserEmail = x.userEmailAddress,
                    CreatorUserProfilePictureId = x.userProfilePictureId,
                    CustomerId = x.re.ProcessId,
                    CustomerLegalIdentityDate = x.sup != null ? x.sup.DynamicFormData.GetData<DateTime>("legalIdentityDate") : DateTime.MinValue,
                    CustomerLegalIdentityName = x.sup != null ? x.per.DynamicFormData.GetStringValue("LegalIdentityName") : null,
                    Id = x.re.Id,
                    CustomerState = x.sup.DynamicFormData.GetStringValue("EBankStatus"),
                    CustomerTradeHistoryResult = x.sup.TradeHistoryResult,
                    Status = x.re.Status,
                    DueDilligenceResult = x.re.Result,
                    RequestDate = x.re.RequestDate,
                    StatusDate = x.re.StatusDate,
                    PersonCode = x.per.DynamicFormData.GetStringValue("PersonCode"),
                    PersonRiskLevel = int.Parse(x.usrDynFormData.GetStringValue("RiskUserLevel", "0")),
                }).ToList();


                return new PagedResultDto<SupplierDueDilligenceProcessDto>(
                           await query.CountAsync(),
                           linkDtos
                );
            }
        }

        /// <summary>
        /// Returns the negation document stored on one supplier due-diligence process as a
        /// temporary file. The process is paired with its non-deleted subject person. If that
        /// person is missing, the query yields null and reading .result throws.
        /// </summary>
        [HttpGet]
        [AbpAuthorize("People.Permissions.Suppliers")]
        public async Task<FileDto> GetSupplierDueDilligenceDocument(long supplierDueDilligenceProcessId)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var queryDdp = from sddpn in SupplierDueDilligenceProcessRepository.GetAllIncluding(m => m.StateDocumentNegation).Where(m => m.Id == supplierDueDilligenceProcessId)
                               from personn in PersonRepository.GetAll()
                               where personn.TenantId == sddpn.SubjectTenantId && personn.Id == sddpn.SubjectId && personn.DeleterUserId == null
                               let supplier =
                                      SupplierRepository.GetAll()
                                      .Where(x => x.PersonId == personn.Id)
                                      .Select(x => x.Id)
                                      .FirstOrDefault()
                               let persId = personn.Id
                               let name = personn.DynamicFormData.GetStringValue("ComercialName")
                               let identification = personn.DynamicFormData.GetStringValue("DocumentNumber")
                               let date = personn.DynamicFormData.GetData<DateTime>("LegalIdentityDate")
                               let prov = personn.DynamicFormData.GetStringValue("Provider")
                               let net_request = supplierDueDilligenceProcessId
                               let code = personn.DynamicFormData.GetStringValue("PersonCode")
                               let supptenantId = personn.TenantId

                               select new
                               {
                                   supp = supplier
                               ,
                                   personId = persId
                               ,
                                   supptenantId = supptenantId
                               ,
                                   result = sddpn
                               ,
                                   resultPersonNameValue = name
                               ,
                                   resultIdentificationValue = identification
                               ,
                                   resultDateValue = date
                               ,
                                   resultProvider = prov
                               ,
                                   resultCode = code
                               ,
                                   resultIdValue = net_request
                               };

                var result = (await queryDdp.FirstOrDefaultAsync()).result;

                // StateDocumentNegation was included in the query, so it is loaded here. Its
                // FileData names the member file that is turned into a temporary file.
                var negationDocument = result.StateDocumentNegation;
                var negationDocumentData = await DynamicFormHelpers.GetMemberFileDataAsync(negationDocument, negationDocument.FileData);
                return GetRegistrationFileDto(negationDocumentData.tempFileId, negationDocumentData.fileName, negationDocumentData.contentType);
            }
        }
        [HttpGet]
        [AbpAuthorize("People.Permissions.Suppliers.External")]
        public async Task<SupplierExternalFormDto> GetSupplierExternalFormData(long supplierId)
        {
            // Falls back to tenant 2 when the session carries no tenant.
            int? tenantId = AbpSession.TenantId ?? 2;
            int externalSupplierTenantId;
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {

                // Joins the supplier with its due-diligence processes, and only the first pair is
                // used.
                var query = from su in SupplierRepository.GetAll().Where(x => x.Id == supplierId)
                            join dig in DueDilligenceProcessRepository.GetAll() on su.Id equals dig.ProcessId
                            select new { userEmail = su.CreatorUserId, StateSubject = su.State, SubjectId = su.Id,
                                Id = dig.Id
                                ,dig.State
                                , status = dig.State
                                , provider = dig.Provider
                                , requestDate = dig.RequestDate
                                , dig.RecordProject
                                , dig.ProcessType
                                , dig.RegisterSourceType
                                , dig.Status
                                , dig.TenantId
                            };
                var result = query.FirstOrDefault();


                var validCreator = await FilterUserRolesAsync();
                // The caller must hold the ROL_EXTERNAL_SUPPLIER role to get a populated answer.
                bool suppplierUserPermission = validCreator.AllRoles.Where(x => x.RoleName == "ROL_EXTERNAL_SUPPLIER").FirstOrDefault() != null;

                NetworkHistory tradeInformation = null;
                DateTime? uploadedTradedTime = null;

                // When the process has a provider, two lookups follow: its network history row for
                // this supplier, and the matching external file whose Type is "3". That file's
                // CreationTime becomes uploadedTradedTime.
                if (result?.provider != null)
                {
                    tradeInformation = (await DueDilligenceProcessRepository.FirstOrDefaultAsync(result.Id)).Provider.NetworkHistorys.FirstOrDefault(x => x.SupplierId == result.SubjectId);
                    var eft003Type = "3";
                    var externalFileStorage = await ExternalFileStorageRepository.FirstOrDefaultAsync(
                                                            x => x.DynamicFormData.GetStringValue("ProviderId") == result.provider.ToString()
                                                              && x.DynamicFormData.GetStringValue("SubjectId") == result.SubjectId.ToString()
                                                              && x.DynamicFormData.GetStringValue("SubjectType") == result.ProcessType.ToString()
                                                              && x.DynamicFormData.GetStringValue("EFTCode") == result.Id.ToString()
                                                              && x.DynamicFormData.GetStringValue("Type") == eft003Type
                                                     );
                    uploadedTradedTime = externalFileStorage?.CreationTime;
                }

                // The query is run again inside the process's own tenant, so the fields checked
                // below come from that tenant.
                if (result != null)
                {
                    externalSupplierTenantId = result.TenantId;
                    using (CurrentUnitOfWork.SetTenantId(externalSupplierTenantId))
                    {
                        result = query.FirstOrDefault();
                    }
                }


                // The DENEGATION_DOCTYPE descriptives at low risk are returned in both outcomes.
                var descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(groupingValues: "DENEGATION_DOCTYPE", riskLevel: WsRiskLevel.Low);

#pragma warning disable CA1307 // Specify StringComparison
                // A populated DTO is returned only when all of these hold: the caller has the
                // role, the supplier State is 0 or 1, and the process Status is in progress,
                // suspended or not started. The process State must also be Requested, and some
                // descriptive Name must contain the given substring, matched ordinally and
                // case-sensitively. Otherwise Id is 0 and only the descriptive list is filled.
                if (suppplierUserPermission && (result?.StateSubject == 0 || result?.StateSubject == 1) && (result?.Status == (int)DueDilligenceProcessStatus.InProggess || result?.Status == (int)DueDilligenceProcessStatus.Suspend || result?.Status == (int)DueDilligenceProcessStatus.NotStarted) && result?.State == DueDilligenceProcessState.Requested && descriptiveList.Any(x => x.Name.Contains("EBank")))
                {
                    return new SupplierExternalFormDto()
                    {

                        Id = result.Id,
                        tradeInformation = tradeInformation?.Id,
                        uploadedTradedTime = uploadedTradedTime,
                        DescriptiveList = descriptiveList,
                    };
                }
#pragma warning restore CA1307 // Specify StringComparison

                return new SupplierExternalFormDto()
                {
                    Id = 0,
                    tradeInformation = null,
                    uploadedTradedTime = null,
                    DescriptiveList = descriptiveList,
                };


            }
        }

        // shared Supplier Bank Accounts

        [AbpAuthorize("People.Permissions.Suppliers.BankAccounts.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task CreateOrUpdateSupplierBankAccount(Peltafen.Compliance.People.Suppliers.SupplierBankAccountEditInput input)
        {
            // A zero Account.Id maps a new account. Otherwise the input is mapped onto the stored
            // account, which GetAsync requires to exist. The supplier, read in its id's tenant, is
            // updated afterwards.
            var supplier = await SupplierRepository.FirstOrDefaultAsync(input.Account.SupplierId.ToTenantId(), input.Account.SupplierId);

            var account = input.Account.Id == 0 ? ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.SupplierBankAccount>(input.Account) : ObjectMapper.Map(input.Account, await SupplierBankAccountRepository.GetAsync(input.Account.Id));
            await SupplierBankAccountRepository.InsertOrUpdateAndGetIdAsync(account);
            await SupplierRepository.UpdateAsync(supplier);
        }

        [AbpAuthorize("People.Permissions.Suppliers.BankAccounts.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task DeleteSupplierBankAccount(EntityDto<long> input)
        {
            // The account is read and deleted in its id's tenant.
            int tenantId = input.Id.ToTenantId();
            var account = await SupplierBankAccountRepository.FirstOrDefaultAsync(tenantId, input.Id);

            await SupplierBankAccountRepository.DeleteAsync(tenantId, account);
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions.Suppliers.BankAccounts.Edit", "People.Permissions.Suppliers.External")]
        public async Task<Peltafen.Compliance.People.Suppliers.SupplierBankAccountEditInput> GetSupplierBankAccountForEdit(EntityDto<long> input)
        {
            // Returns the account with its bank descriptive name. The fallback lookup in the id's
            // tenant returns the account without BankIdDescription.
            int tenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var query = from doc in db.SupplierBankAccounts
                            where (doc.TenantId == input.Id.ToTenantId() && doc.Id == input.Id)
                            join it in db.Descriptives
                                on doc.BankId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };

                Peltafen.Compliance.People.Suppliers.SupplierBankAccount account;

                var query_res = await query.FirstOrDefaultAsync();
                if (query_res != null)
                {
                    account = query_res.doc;
                    var result = new Peltafen.Compliance.People.Suppliers.SupplierBankAccountEditInput()
                    {
                        Account = ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.SupplierBankAccountDto>(account)
                    };
                    result.Account.BankId = query_res.doc.BankId;
                    result.Account.BankIdDescription = query_res.it == null ? null : query_res.it.Name;
                    return result;
                }
                account = await SupplierBankAccountRepository.FirstOrDefaultAsync(tenantId, input.Id);
                return new Peltafen.Compliance.People.Suppliers.SupplierBankAccountEditInput() { Account = ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.SupplierBankAccountDto>(account) };
            }
        }

        [HttpPost]
        [AbpAuthorize("People.Permissions.Suppliers.BankAccounts.Edit", "People.Permissions.Suppliers.External")]
        public async Task<PagedResultDto<Peltafen.Compliance.People.Suppliers.SupplierBankAccountDto>> GetSupplierBankAccountsForList(Peltafen.Compliance.People.Suppliers.SupplierBankAccountListInput input)
        {
            // Pages a supplier's bank accounts, newest first, with their bank descriptive names.
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {

                var supplier = await SupplierRepository.FirstOrDefaultAsync(input.SupplierId.Value.ToTenantId(), input.SupplierId.Value);

                var filteredLinks = SupplierBankAccountRepository
                                        .GetAllIncluding(db, x => x.TenantId == input.SupplierIdTenantId
                                                              && x.SupplierId == input.SupplierId)
                                        .OrderByDescending(x => x.CreationTime);

                // Operational requests keep accounts that match either the tenant or the supplier.
                // Administrative requests keep only the supplier's accounts in that tenant whose
                // EBankVisibilityLevel is Visible. Any other source adds nothing beyond the base
                // filter.
                var query = from doc in filteredLinks
                            .WhereIf(input.HostPortalSource == (int)HostPortalSource.Operational
                                  , x => x.TenantId == input.SupplierIdTenantId
                                      || x.SupplierId == input.SupplierId).WhereIf(input.HostPortalSource == (int)HostPortalSource.Administrative
                                                     , x => x.TenantId == input.SupplierIdTenantId
                                       && x.SupplierId == input.SupplierId
                                       && x.EBankVisibilityLevel == EBankVisibilityLevel.Visible)
                            join it in db.Descriptives
                                on doc.BankId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc, it };

                var filteredLinksQuery = query
                                            .OrderByDescending(x => x.doc.CreationTime)
                                            .PageBy(input);
                var currentPage = await filteredLinksQuery.ToListAsync();

                // ExternalComment is returned only for visible accounts on Administrative
                // requests, and every other row gets an empty string.
                var linkDtos = currentPage.Select(x => new Peltafen.Compliance.People.Suppliers.SupplierBankAccountDto()
                {
                    SupplierId = x.doc.SupplierId,
                    BankId = x.doc.BankId,
                    BankIdDescription = x.it == null ? null : x.it.Name,
                    BankCode = x.doc.BankCode,
                    BankName = x.doc.BankName,
                    SwiftCode = x.doc.SwiftCode,
                    AccountName = x.doc.AccountName,
                    AccountNumber = x.doc.AccountNumber,
                    AccountType = x.doc.AccountType,
                    ACHAccount = x.doc.ACHAccount,
                    ACHRoute = x.doc.ACHRoute,
                    ACHRouteACH = x.doc.ACHRouteACH,
                    BankAccountType = x.doc.AccountType,
                    BankAdress = x.doc.BankAdress,
                    BankCity = x.doc.BankCity,
                    CBU = x.doc.CBU,
                    CBUCode = x.doc.CBUCode,
                    IBAN = x.doc.IBAN,
                    Id = x.doc.Id,
                    IntermediaryAccount = x.doc.IntermediaryAccount,
                    IntermediaryBankCode = x.doc.IntermediaryBankCode,
                    IntermediaryBankAdress = x.doc.IntermediaryBankAdress,
                    IntermediaryBankName = x.doc.IntermediaryBankName,
                    IntermediarySwiftCode = x.doc.IntermediarySwiftCode,
                    ExternalComment = (x.doc.EBankVisibilityLevel == EBankVisibilityLevel.Visible && input.HostPortalSource == (int)HostPortalSource.Administrative) ? x.doc.ExternalComment : "",
                    Account = ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.SupplierBankAccount>(x.doc)
                }).ToList();

                return new PagedResultDto<Peltafen.Compliance.People.Suppliers.SupplierBankAccountDto>(
                    await query.CountAsync(),
                    linkDtos
                );
            }
        }

        [AbpAuthorize("People.Permissions.Suppliers.BankAccounts.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task RecoverSupplierBankAccount(EntityDto<long> input)
        {
            // Undelete with the soft-delete filter off; the unit of work saves the change.
            int tenantId = input.Id.ToTenantId();
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var account = await SupplierBankAccountRepository.FirstOrDefaultAsync(tenantId, input.Id);

                account.IsDeleted = false;
            }

        }

        // shared Supplier Documents

        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task CreateOrUpdateSupplierDocument(Peltafen.Compliance.People.Suppliers.SupplierDocumentEditInput input)
        {
            // Same split as the customer document method: Id 0 inserts input.Document and any
            // other Id updates it, each in the tenant derived from the Id.
            int tenantId = input.Id.ToTenantId();

            Supplier supplier;
            if (input.Id == 0)
            {

                await SupplierDocumentRepository.InsertOrUpdateAndGetIdAsync(input.Document, tenantId);
                supplier = await SupplierRepository.FirstOrDefaultAsync(input.Id);
            }
            else
            {
                await SupplierDocumentRepository.UpdateAsync(tenantId, input.Document);
                supplier = await SupplierRepository.FirstOrDefaultAsync(input.Id);
            }
        }

        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task DeleteSupplierDocument(EntityDto<long> input)
        {
            // The document is read and deleted in its id's tenant.
            int tenantId = input.Id.ToTenantId();
            var document = await SupplierDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

            await SupplierDocumentRepository.DeleteAsync(tenantId, document);
            var supplier = await SupplierRepository.FirstOrDefaultAsync(document.SupplierId);
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        public async Task<FileDto> GetSupplierDocumentFileDto(EntityDto<long> input)
        {
            // Returns null when the document is missing or lacks a token or name.
            int tenantId = input.Id.ToTenantId();
            var document = await SupplierDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

            return GetFileDtoFromSupplierDocument(document);
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        public async Task<Peltafen.Compliance.People.Suppliers.SupplierDocumentEditDto> GetSupplierDocumentForEdit(EntityDto<long> input)
        {
            // Works like GetCustomerDocumentForEdit, except that the document types are chosen
            // with the Perfil form value of the supplier's person.
            int tenantId = input.Id.ToTenantId();
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var query = from doc in db.SupplierDocuments.Where(x => x.TenantId == input.Id.ToTenantId()
                                                                         && x.Id == input.Id)
                            join it in db.DefinedDocuments
                                on doc.DefinedDocumentId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc = doc, it = it };



                Peltafen.Compliance.People.Suppliers.SupplierDocument document;
                Descriptive descriptive;
                long descriptiveId;


                var query_res = await query.FirstOrDefaultAsync();
                if (query_res != null)
                {
                    descriptiveId = query_res.doc.DefinedDocumentId;
                    document = query_res.doc;
                    descriptive = query_res.it;
                }
                else
                {
                    document = await SupplierDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);
                    descriptiveId = 0;
                    descriptive = null;
                }
                var result = ObjectMapper.Map<Peltafen.Compliance.People.Suppliers.SupplierDocumentEditDto>(document);
                result.DefinedDocumentCode = descriptive?.Code;
                result.DefinedDocumentId = descriptive?.Id;
                result.DefinedDocumentText = descriptive?.Name;
                result.File = GetFileDtoFromSupplierDocument(document);
                // Person is included because its form data supplies Perfil.
                var supplier = await SupplierRepository.GetAllIncluding(x => x.Person).FirstOrDefaultAsync(x => x.Id == document.SupplierId);
                var dynFormData = await DynamicFormHelpers.GetDynFormDataAsync(supplier.Person);

                var type = (from et in db.Descriptives.Where(x => x.Id == descriptiveId)
                            join it in db.Descriptives
                            on et.ParentDescriptiveId
                            equals it.Id
                            select new { it }).FirstOrDefault();
                var typeId = type != null ? type.it.Id : 0;

                result.Types = await DefinedDocumentRepository.GetDocumentTypesAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                    , customerType: dynFormData.GetData<string>("Perfil")
                    , typeId));

                return result;
            }
        }

        /// <summary>
        /// Same rule as GetFileDtoFromCustomerDocument: token and name are both required, otherwise
        /// the result is null.
        /// </summary>
        private FileDto GetFileDtoFromSupplierDocument(Peltafen.Compliance.People.Suppliers.SupplierDocument document)
        {
            if (string.IsNullOrEmpty(document?.FileToken) || string.IsNullOrEmpty(document?.FileName))
            {
                return null;
            }

            return new FileDto()
            {
                FileToken = document.FileToken,
                FileName = document.FileName,
                FileType = document.FileType
            };
        }

        /// <summary>
        /// Pages a supplier's documents like GetCustomerDocumentsForList. The client descriptive
        /// list uses no profile for Operational requests and the person's Perfil otherwise.
        /// SupplierIpTenanatId must have a value, since it is cast to int.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        public async Task<PagedResultDto<Peltafen.Compliance.People.Suppliers.SupplierDocumentDto>> GetSupplierDocumentsForList(Peltafen.Compliance.People.Suppliers.SupplierDocumentListInput input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext())
              
            {
                var supplier = await SupplierRepository.FirstOrDefaultAsync(input.SupplierIdTenantId, input.SupplierId);

                var filteredLinks = SupplierDocumentRepository
                                        .GetAllIncluding(db,x => x.TenantId == input.SupplierIdTenantId
                                                        && x.SupplierId == input.SupplierId)
                                        .OrderByDescending(x => x.DocumentDate);

                var query = from doc in filteredLinks
                            join it in db.DefinedDocuments
                                on doc.DefinedDocumentId
                            equals it.Id
                            into itLj
                            from it in itLj.DefaultIfEmpty()
                            select new { doc = doc, it = it };



                var person = await PersonRepository.FirstOrDefaultAsync((int)input.SupplierIpTenanatId, supplier.PersonId);
                var defindedDocumentmap = await DefinedDocumentRepository.GetAll().ToListAsync();
                List<Descriptive> descriptiveList = null;

                if (input.HostPortalSource == (int)HostPortalSource.Operational)
                {
                    descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low));
                }
                else
                {
                    var valueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync(person);
                    descriptiveList = await DynamicFormHelpers.GetValuesForItemAsync(await DynamicFormHelpers.GetRiskLevel(wsRiskLevel: WsRiskLevel.Low
                         , customerType: valueInDynamicForm.GetData<string>("Perfil")));
                }

                var filteredLinksQuery = query
                                           .WhereIf(input.CalifiedTypeId.HasValue && input.CalifiedTypeId.Value != 0, x => x.it == null || x.it.ParentDescriptiveId == input.CalifiedTypeId)
                                           .OrderByDescending(x => x.it == null ? 0 : x.it.ParentDescriptiveId)
                                           .PageBy(input);

                var currentPage = await filteredLinksQuery.ToListAsync();

                var linkDtos = currentPage.Select(x => new Peltafen.Compliance.People.Suppliers.SupplierDocumentDto()
                {
                    Comment = x.doc.Comment,
                    SupplierId = x.doc.SupplierId,
                    DefinedDocumentId = x.doc.DefinedDocumentId,
                    DefinedDocumentText = x.doc.DefinedDocumentText,
                    DefinedDocumentIdCode = x.it == null ? null : x.it.Code,
                    DocumentDate = x.doc.DocumentDate,
                    DocumentEndDate = x.doc.DocumentEndDate,
                    FileName = x.doc.FileName,
                    FileToken = x.doc.FileToken,
                    FileType = x.doc.FileType,
                    Id = x.doc.Id,
                    VersionType = x.doc.VersionType,
                    Types = defindedDocumentmap,
                    valueInDynamicForm = DynamicFormHelpers.GetDynFormDataAsync(person).Result,
                    DocumentName = x.it == null ? "Generico" : x.it.Name,
                    ListValuesClient = descriptiveList
                }).ToList();


                return new PagedResultDto<Peltafen.Compliance.People.Suppliers.SupplierDocumentDto>(
                           await query.CountAsync(),
                           linkDtos
                );
            }
        }

        [AbpAuthorize("People.Permissions.Suppliers.Documents.Edit", "People.Permissions.Suppliers.External")]
        [HttpPost]
        public async Task RecoverSupplierDocument(EntityDto<long> input)
        {
            // Undelete with the soft-delete filter off; the unit of work saves the change.
            int tenantId = input.Id.ToTenantId();
            using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.SoftDelete))
            {
                var document = await SupplierDocumentRepository.FirstOrDefaultAsync(tenantId, input.Id);

                document.IsDeleted = false;
            }

        }




        #endregion

        #region Shared CustomerKyc methods

        /// <summary>
        /// Inserts or updates a KYC record for a customer and returns the KYC id. When
        /// CreateDocument is set and a file was uploaded, it stores that file under a new name and
        /// sends it to the document store in the background.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Kyc.Edit")]
        [HttpPost]
        public async Task<long> CreateCustomerKyc(Peltafen.Compliance.People.Customers.CustomerKycEditInput input)
        {
            int tenantId = input.Id.ToTenantId();
            long result;
            var customer = await CustomerRepository.FirstOrDefaultAsync(tenantId, input.Kyc.CustomerId);

            Peltafen.Compliance.People.Customers.CustomerKycDocModel doc = null;

            try
            {
                doc = input.CustomerKycDocModel;
                // The customer must have a SucursalId, because its branch code is written into the
                // file codes below.
                var sucursal = await SucursalRepository.FirstOrDefaultAsync(customer.SucursalId.Value);
                var customerKyc = await CustomerKycRepository.FirstOrDefaultAsync(tenantId: input.CustomerIdTenantId, x => x.Id == input.Id);
                 

                // A null or zero Id inserts input.Kyc and copies the new id into input.Id, which
                // becomes the stored file's ParentId. Otherwise the given Id is kept and the
                // record is updated.
                if (input.Id == null || input.Id.Value == 0)
                {
                    result = await CustomerKycRepository.InsertOrUpdateAndGetIdAsync(input.Kyc);
                    input.Id = result;
                }
                else
                {
                    result = input.Id.Value;
                    await CustomerKycRepository.UpdateAsync(tenantId, input.Kyc);

                }

                // Send Created Document to DMS
                if (input.CreateDocument)
                {
                    #region Send Created Document to DMS
                    // A null Documento means the upload was removed, so nothing is sent again.
                    var documentFile = doc.Documento;

                    // Si fue eliminado el documento en el UploaderInput el campo documentfile
                    // esta vacio y no es necesario enviarlo de nuevo al DMS
                    if (documentFile != null)
                    {
                        // The uploaded bytes are taken from the temporary file cache by their
                        // token.
                        var bytes = await TempFileCacheManager.GetFileAsBytesOrNullAsync(documentFile.FileToken);

                        //Guardar el documento en el DMS
                        var dmsDocumentDir = await DMSDocumentTypeRepository.FirstOrDefaultAsync(x => x.Code == (input.DmsDocumentTypeDir ?? "kyc"));
                        // The stored name is a new GUID plus the original extension, so
                        // "report.pdf" becomes "<guid>.pdf". It is saved in the KYC form field
                        // KycFile, which GetCustomerKycDocument reads later. DmsDocumentTypeDir
                        // defaults to "kyc".
                        var kycFile = $"{Guid.NewGuid()}{Path.GetExtension(documentFile.FileName)}";
                        var kycFormData = await DynamicFormHelpers.GetDynFormDataAsync(input.Kyc);
                        kycFormData.SetStringValue("KycFile", kycFile);
                        await DynamicFormHelpers.SaveDynamicFormDataAsync(input.Kyc, kycFormData);
                        // MimeType is the Extension of the first MimeType row whose Extension is
                        // contained in FileType. When no row matches, it is
                        // TypeFileConst.UnknownMimeTypes.
                        var memberStoredFile = new MemberStoredFile()
                        {
                            TenantId = input.CustomerIdTenantId,
                            ParentId = input.Id,
                            FileName = kycFile,
                            FileType = documentFile.FileType,
                            UploadedByUserId = AbpSession.UserId.Value,
                            MimeType = (await MimeTypeRepository.FirstOrDefaultAsync(m => documentFile.FileType.Contains(m.Extension))) != null ? (await MimeTypeRepository.FirstOrDefaultAsync(m => documentFile.FileType.Contains(m.Extension))).Extension : TypeFileConst.UnknownMimeTypes
                        };

                        // All four dates take the current UTC time.
                        var memberfilecode = new MembersFileCodes()
                        {
                            SucursalCode = sucursal.Code,
                            ReferenceDateTnx = DateTime.UtcNow,
                            OriginDate = DateTime.UtcNow,
                            UploadDate = DateTime.UtcNow,
                            OperationDate = DateTime.UtcNow,
                            CustomerId = customer.Id
                        };

                        // contentLength is the byte count and sourcePath is the web upload folder.
                        // The third value is discarded.
                        var (contentLength, sourcePath, _) = (bytes.Length, FileDtoConsts.WebUploadFolder, (await DynamicFormHelpers.GetDynFormDataAsync(customerKyc)).GetData<string>("KycFile"));


                        var member = (await DynamicFormHelpers.GetWorkerInputMemberAsync(customer)).SenderMember;
                        // ApplicationId stays null when the worker input has no sender member.
                        memberfilecode.ApplicationId = member != null ? await DynamicFormHelpers.GetLastApplicationIdAsync(member) : null;

                        await DMSFileSenderWork.SendBackgroundFileAsync(customer, memberStoredFile, bytes, sourcePath
                            , kycFile
                            , contentLength, dmsDocumentDir.Id, memberfilecode, CurrentUnitOfWork);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Lists a customer's KYC records. All rows with form data are read into memory and then
        /// filtered. Unless IsSupplier is true, rows whose ClientType is "DataToIntranet" are
        /// dropped. When IsFromProject is given, it must equal RiskAssessmentProjectTenantId. The
        /// page is taken from the rows sorted newest first.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("People.Permissions.Customers.Kyc", "People.Permissions.Customers.Kyc.Edit")]
        public async Task<PagedResultDto<Peltafen.Compliance.People.Customers.CustomerKycDto>> GetCustomerKycForList(Peltafen.Compliance.People.Customers.CustomerKycListInput input)
        {
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                var filteredLinks = (await CustomerKycRepository
                    .GetAllIncluding(db, x => x.TenantId == input.CustomerIdTenantId
                                          && x.CustomerId == input.CustomerId 
                                          && x.SerializedDynFormData != null).ToListAsync()).AsQueryable()
                                          .WhereIf(input.IsSupplier == null || !input.IsSupplier.Value, x => x.DynamicFormData.GetStringValue("ClientType") != "DataToIntranet")
                                          .WhereIf(input.IsFromProject.HasValue == true, x => x.RiskAssessmentProjectTenantId == input.IsFromProject)
                                          .OrderByDescending(x => x.CreationTime);



                var query = from cust in filteredLinks
                            select new { cust };

                var filteredLinksQuery = query
                                           .PageBy(input)
                                           .OrderByDescending(x => x.cust.CreationTime);

                var currentPage = filteredLinksQuery.ToList();

                var sucursal = await CustomerRepository.GetAll().Where(x => x.TenantId == input.CustomerIdTenantId && x.Id == input.CustomerId).Select(x => (int)x.SucursalId).FirstOrDefaultAsync();
                var customer = await db.Customers.FirstOrDefaultAsync(x => x.Id == input.CustomerId && x.TenantId == input.CustomerIdTenantId);
                
                var kycResult = default(CustomerKycResultDto);
                var results = new List<CustomerKycResultDto>(); 
                var dto = new CustomerKycDto();

                foreach(var x in currentPage)
                {
                    dto = ObjectMapper.Map<CustomerKycDto>(x.cust);
                    
                        // Each result also gathers comments, form data, the customer name and the
                        // branch name, but only its CustomerKyc part is returned. CustomerName
                        // uses LegalIdentityName, or ComercialName when that is null.
                        kycResult = new CustomerKycResultDto
                                {
                                    CommentList = await db.CommentAndStatusCustomerKyc.Where(c => c.CustomerKycId == x.cust.Id).ToArrayAsync(),
                                    CustomerKyc = dto,
                                    SupplierId = x.cust.SupplierId,
                                    CustomerKycValueInDynamicForm = await DynamicFormHelpers.GetDynFormDataAsync(x.cust),
                                    CustomerName = customer.DynamicFormData.GetStringValue("LegalIdentityName") ?? customer.DynamicFormData.GetStringValue("ComercialName"),
                                    SucursalName = (await DynamicFormHelpers.GetDynFormDataAsync(await SucursalRepository.FirstOrDefaultAsync(sucursal))).GetStringValue("Name1")
                                };
                    
                    results.Add(kycResult);
                }
                
                

                // The total is the count of all filtered rows, not only those on the page.
                return new PagedResultDto<Peltafen.Compliance.People.Customers.CustomerKycDto>(
                           query.Count(),
                           results.Select(x => x.CustomerKyc).ToList()
                );
            }
        }
        #endregion Shared CustomerKyc methods





        #region CommonApp

        /// <summary>
        /// Reads the current tenant's people settings with defaults: counters start at "1", digit
        /// counts at 8, and the two flags at "true" and "false". A stored digit count that is not a
        /// number makes int.Parse throw.
        /// </summary>
        public async Task<PeopleSettingsEditDto> GetPeopleSettings()
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;
            using (var db = ComplianceDbContextProvider.GetDbContext(tenantId))
            {
                return new PeopleSettingsEditDto
                {
                    SetShareHistoryOnCompaniesInTradeHistory = await PersonPrefsService.GetSettings("ShareHistoryOnCompaniesInTradeHistory", "true"),
                    SetSuppliersModuleFeatures = string.Join(",", await PersonPrefsService.GetSettings("SuppliersModuleFeatures").ToStringArrayAsync()),
                    EmailPreSendEBankNotification = await PersonPrefsService.GetSettings("EmailPreSendEBankNotification"),
                    EmailSendEBankNotification = await PersonPrefsService.GetSettings("EmailSendEBankNotification"),
                    EmailPreSendToSupplierEBankNotification = await PersonPrefsService.GetSettings("EmailPreSendToSupplierEBankNotification"),
                    EmailSendToSupplierEBankNotification = await PersonPrefsService.GetSettings("EmailSendToSupplierEBankNotification"),

                    Customer_NextCode_From_Sequential = await PersonPrefsService.GetSettings("Customer.NextCode.From.Sequential", "1"),
                    Customer_NextCode_From_SequentialNumberOfDigits = int.Parse(await PersonPrefsService.GetSettings("Customer.NextCode.From.Sequential.NumberOfDigits", "8")),


                    CustomerPsp_NextCode_From_Sequential = await PersonPrefsService.GetSettings("CustomerPsp.NextCode.From.Sequential", "1"),
                    CustomerPsp_NextCode_From_SequentialNumberOfDigits = int.Parse(await PersonPrefsService.GetSettings("CustomerPsp.NextCode.From.Sequential.NumberOfDigits", "8")),


                    Supplier_NextCode_From_Sequential = await PersonPrefsService.GetSettings("Supplier.NextCode.From.Sequential", "1"),
                    Supplier_NextCode_From_SequentialNumberOfDigits = int.Parse(await PersonPrefsService.GetSettings("Supplier.NextCode.From.Sequential.NumberOfDigits", "8")),


                    SupplierPsp_NextCode_From_Sequential = await PersonPrefsService.GetSettings("SupplierPsp.NextCode.From.Sequential", "1"),
                    SupplierPsp_NextCode_From_SequentialNumberOfDigits = int.Parse(await PersonPrefsService.GetSettings("SupplierPsp.NextCode.From.Sequential.NumberOfDigits", "8")),



                    CreateCustomerFromLdap = await PersonPrefsService.GetSettings("CreateCustomerFromLdap", "false")
                };
            }
        }

        /// <summary>
        /// Writes every editable setting inside its own unit of work, with the MayHaveTenant filter
        /// off during the writes. The counters written here are the ones the create methods read
        /// and increment. For example, setting the Customer counter to "100" makes the next new
        /// customer draw the formatted form of 100. The digit-count settings are not written.
        /// </summary>
        public async Task UpdatePeopleSettings(PeopleSettingsEditDto input)
        {
            int tenantId = CurrentUnitOfWork.GetTenantId().Value;

            using (var uow = UnitOfWorkManager.Begin())
            {
                try
                {
                    using (var db = ComplianceDbContextProvider.GetDbContext(tenantId))
                    {
                        using (CurrentUnitOfWork.DisableFilter(Abp.Domain.Uow.AbpDataFilters.MayHaveTenant))
                        {
                            await PersonPrefsService.UpdateSettings("ShareHistoryOnCompaniesInTradeHistory", input.SetShareHistoryOnCompaniesInTradeHistory);

                            await PersonPrefsService.UpdateSettings("SuppliersModuleFeatures", input.SetSuppliersModuleFeatures);

                            await PersonPrefsService.UpdateSettings("EmailPreSendEBankNotification", input.EmailPreSendEBankNotification);

                            await PersonPrefsService.UpdateSettings("EmailSendEBankNotification", input.EmailSendEBankNotification);

                            await PersonPrefsService.UpdateSettings("EmailPreSendToSupplierEBankNotification", input.EmailPreSendToSupplierEBankNotification);

                            await PersonPrefsService.UpdateSettings("EmailSendToSupplierEBankNotification", input.EmailSendToSupplierEBankNotification);

                            await PersonPrefsService.UpdateSettings("Customer.NextCode.From.Sequential", input.Customer_NextCode_From_Sequential);

                            await PersonPrefsService.UpdateSettings("Supplier.NextCode.From.Sequential", input.Supplier_NextCode_From_Sequential);

                            await PersonPrefsService.UpdateSettings("CustomerPsp.NextCode.From.Sequential", input.CustomerPsp_NextCode_From_Sequential);

                            await PersonPrefsService.UpdateSettings("SupplierPsp.NextCode.From.Sequential", input.SupplierPsp_NextCode_From_Sequential);

                            await PersonPrefsService.UpdateSettings("CreateCustomerFromLdap", input.CreateCustomerFromLdap);

                            await PersonPrefsService.UpdateSettings("P2pProvider", input.P2pProvider);

                            await PersonPrefsService.UpdateSettings("S13PeltafenApiEndpoint", input.S13PeltafenApiEndpoint);

                        }
                    }

                    // Changes are saved explicitly before the unit of work completes.
                    await UnitOfWorkManager.Current.SaveChangesAsync();
                    await uow.CompleteAsync();
                }
                catch (Exception e)
                {
                    // On any failure the unit of work is disposed without completing, so none of
                    // the writes is kept, and the exception is rethrown.
                    uow.Dispose();
                    throw;
                }

            }
        }

        #endregion
    }
}
