/*
 * Builds the PDF reports of a customer's KYC and of a supplier's due diligence process. Each
 * report gathers one model from the customer or supplier, its dynamic form, its lists and its
 * person's addresses and corporate structure. Each list is read as a single page of up to
 * int.MaxValue rows, so the report holds every row. GetReportPersonAsync overwrites the person
 * fields of the mapped DTO with what the report shows. GetReportFileDto caches the built bytes and
 * returns a FileDto that points to them.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.UI;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Suppliers;

namespace Peltafen.Compliance.People
{
    public partial class PeopleAppService
    {
        public ICorporateStructureApplicationService CorporateStructureAppService { get; set; }

        public DueDilligenceApplicationService DueDilligenceAppService { get; set; }

        /// <summary>
        /// The KYC report of a customer: the customer and its person, its form, the comments on its KYCs, its documents,
        /// the addresses and corporate structure of its person.
        /// </summary>
        [AbpAuthorize("People.Permissions.Customers.Kyc", "People.Permissions.Customers.Kyc.Edit")]
        [HttpGet]
        public async Task<FileDto> GetCustomerKycReport(long customerId)
        {
            // A missing customer ends the call with a localized message before any other data is
            // read.
            var customer = await CustomerRepository.FirstOrDefaultAsync(customerId) ?? throw new UserFriendlyException(L("NoExisteEntidad"));
            // The report needs a person, so a customer with no PersonId makes Value throw here.
            var personId = customer.PersonId.Value;
            // Comments are the texts of every comment on any KYC of this customer, oldest first,
            // joined by "<br/>" so the document shows one per line; with no comments this is an
            // empty string.
            var model = new CustomerKycDocModel
            {
                Customer = ObjectMapper.Map<CustomerDto>(customer),
                CustomerDynamicFormView = await DynamicFormHelpers.CreateViewAsync(customer.TenantId, EntityNames.Customer, customer.SerializedDynFormData),
                Comments = string.Join("<br/>", await GetService<IRepository<CommentAndStatusCustomerKyc, long>>().GetAll()
                    .Where(c => CustomerKycRepository.GetAll().Any(k => k.Id == c.CustomerKycId && k.CustomerId == customerId))
                    .OrderBy(c => c.CreationTime).Select(c => c.Comment).ToListAsync()),
                Documents = (await GetCustomerDocumentsForList(new CustomerDocumentListInput { CustomerId = customerId, CustomerIdTenantId = customer.TenantId, CustomerIpTeanantId = customer.TenantId, MaxResultCount = int.MaxValue })).Items.ToList(),
                Domicilios = (await GetDomiciliosForList(new DomicilioListInput { PersonId = personId, PersonIdTenantId = customer.PersonIdTenantId.Value, MaxResultCount = int.MaxValue })).Items.ToList(),
                CorporateStructure = (await CorporateStructureAppService.GetCorporateStructureForList(personId)).ToList()
            };
            (model.Customer.PersonTipo, var legalName, model.Customer.Surname, model.Customer.Name, model.Customer.IdentificationType, model.Customer.IdentificationNumber, model.Customer.Email, model.Customer.Phone, model.Customer.NationalidadNombrePais) = await GetReportPersonAsync(personId);
            // A business name that mapping already gave is kept, and only a null one takes the
            // person's legal name.
            model.Customer.BusinessName ??= legalName;

            // The file name carries the customer's Codigo, so a customer with Codigo 123 gets "KYC
            // 123.pdf".
            return GetReportFileDto($"KYC {customer.Codigo}.pdf", new CustomerKycDocBuilder().BuildDocument(model));
        }

        /// <summary>
        /// The report of a supplier's due diligence process: the process, the supplier and its person, its form, bank
        /// accounts and documents, the addresses and corporate structure of its person and its due diligence processes.
        /// </summary>
        [AbpAuthorize("People.Permissions.Suppliers")]
        [HttpGet]
        public async Task<FileDto> GetSupplierDueDilligenceReport(long dueDilligenceProcessId)
        {
            // A null process and a process of any other type both fail the check below, so neither
            // can reach a supplier.
            var process = await DueDilligenceAppService.GetDueDilligenceProcess(dueDilligenceProcessId);
            if (process?.ProcessType != DueDilligenceProcessType.Supplier)
            {
                throw new UserFriendlyException(L("NoExisteEntidad"));
            }

            // The ProcessId of a supplier process is read as the supplier's Id.
            var supplier = await GetSupplier(new EntityDto<long>(process.ProcessId));
            var personId = supplier.Supplier.PersonId.Value;
            (supplier.PersonTipo, var legalName, supplier.Surname, supplier.Name, supplier.IdentificationType, supplier.IdentificationNumber, supplier.Email, supplier.Phone, supplier.NationalidadNombrePais) = await GetReportPersonAsync(personId);
            // Unlike the customer report, the person's legal name wins over the supplier's own
            // SupplierName, which is only the fallback.
            supplier.BusinessName = legalName ?? supplier.Supplier.SupplierName;
            var model = new SupplierDueDilligenceDocModel
            {
                DueDilligenceProcess = process,
                Supplier = supplier,
                SupplierDynamicFormView = await DynamicFormHelpers.CreateViewAsync(supplier.TenantId, EntityNames.Supplier, (await SupplierRepository.GetAsync(supplier.Id)).SerializedDynFormData),
                BankAccounts = (await GetSupplierBankAccountsForList(new SupplierBankAccountListInput { SupplierId = supplier.Id, SupplierIdTenantId = supplier.TenantId, MaxResultCount = int.MaxValue })).Items.ToList(),
                Documents = (await GetSupplierDocumentsForList(new SupplierDocumentListInput { SupplierId = supplier.Id, SupplierIdTenantId = supplier.TenantId, SupplierIpTenanatId = supplier.TenantId, MaxResultCount = int.MaxValue })).Items.ToList(),
                Domicilios = (await GetDomiciliosForList(new DomicilioListInput { PersonId = personId, PersonIdTenantId = supplier.Supplier.PersonIdTenantId.Value, MaxResultCount = int.MaxValue })).Items.ToList(),
                CorporateStructure = (await CorporateStructureAppService.GetCorporateStructureForList(personId)).ToList(),
                DueDilligenceProcesses = (await GetSupplierDueDilligenceProcessForList(new SupplierDueDilligenceProcessListInput { PersonIdTenantId = supplier.Supplier.PersonIdTenantId.Value, MaxResultCount = int.MaxValue })).Items.Where(p => p.CustomerId == supplier.Id).ToList()
            };

            // The PDF is built from the model and cached under the file's token. The name is made
            // from the supplier's Codigo.
            return GetReportFileDto($"Due diligence {supplier.Supplier.Codigo}.pdf", new SupplierDueDilligenceDocBuilder().BuildDocument(model));
        }

        /// <summary>
        /// The person of a customer or supplier as its report shows it: a legal person or not, its legal name, surnames,
        /// names, identification type and number, e-mail, phone and nationality.
        /// </summary>
        private async Task<(PersonTipos, string, string, string, string, string, string, string, string)> GetReportPersonAsync(long personId)
        {
            // Two reads of one person are needed: the person gives names, contacts and form data,
            // and the viewer gives the person type and the name of the identification.
            var person = await GetPerson2(personId);
            var viewer = await GetPersonViewer(personId);
            // Callers deconstruct this tuple by position, so its order (type, legal name,
            // surnames, names, identification type, number, e-mail, phone, nationality) must match
            // theirs. A person with no dynamic form data gets a null legal name, and a missing
            // identification name or number becomes an empty string.
            return (viewer.IsIndividual ? PersonTipos.Fisica : PersonTipos.Juridica, person.DynamicFormData?.GetStringValue("LegalIdentityName"),
                person.LastNames, person.FirstNames, viewer.IdentificationName ?? "", person.DocumentNumber ?? "", person.Email, person.Phone, person.Nationality);
        }

        private FileDto GetReportFileDto(string fileName, byte[] pdf)
        {
            var file = new FileDto(fileName, FileDto.MimeTypes.ApplicationPdf);
            // The bytes are not returned in the DTO itself. They are stored in the temporary file
            // cache under the token the new FileDto carries, so a download by that token finds
            // them.
            TempFileCacheManager.SetFile(file.FileToken, pdf);
            return file;
        }
    }
}
