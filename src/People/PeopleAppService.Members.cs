/*
 * Gathers the people service's data access and helpers. Repositories come in by property
 * injection, while the dynamic property repositories are resolved on each access. The helpers
 * queue risk reassessment jobs when addresses or activities change, decide whether a supplier can
 * become a customer, and assemble the supplier due diligence screen. They also filter person
 * queries by text and role and read the current user's roles. The worker methods only queue
 * background jobs and return a completed task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using Abp.DynamicEntityProperties;
using Abp.Runtime.Session;
using Abp.Runtime.Validation;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Domain.Entities;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Settings;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.People
{
    public partial class PeopleAppService
    {
        public IRepository<Person, long> PersonRepository { get; set; }

        public IRepository<Customer, long> CustomerRepository { get; set; }

        public IRepository<Supplier, long> SupplierRepository { get; set; }

        public IRepository<Domicilio, long> DomicilioRepository { get; set; }

        public IRepository<PersonActividad, long> PersonActividadRepository { get; set; }

        public IRepository<CustomerDocument, long> CustomerDocumentRepository { get; set; }

        public IRepository<CustomerKyc, long> CustomerKycRepository { get; set; }

        public IRepository<SupplierDocument, long> SupplierDocumentRepository { get; set; }

        public IRepository<SupplierBankAccount, long> SupplierBankAccountRepository { get; set; }

        public IRepository<IdentificationType, long> IdentificationTypeRepository { get; set; }

        public IRepository<MatrixConfiguration, long> MatrixConfigurationRepository { get; set; }

        public IRepository<UserRequestHistory, long> UserRequestHistoryRepository { get; set; }

        public IRepository<Sucursal, int> SucursalRepository { get; set; }

        public IRepository<EntityIdTenantId, long> EntityIdTenantIdRepository { get; set; }

        public IDefinedDocumentRepository DefinedDocumentRepository { get; set; }

        public IRepository<DueDilligenceProcess, long> DueDilligenceProcessRepository { get; set; }

        public IRepository<SupplierInTradeHistory, long> SupplierInTradeHistoryRepository { get; set; }

        public IRepository<SupplierDueDilligenceProcess, long> SupplierDueDilligenceProcessRepository { get; set; }

        public IRepository<SuppliersSucursal, long> SuppliersSucursalRepository { get; set; }

        public IRepository<BinaryObject, Guid> BinaryObjectRepository { get; set; }

        public IRepository<ExternalFileStorage, long> ExternalFileStorageRepository { get; set; }

        public IRepository<DMSDocumentType, long> DMSDocumentTypeRepository { get; set; }

        public IRepository<MimeType, long> MimeTypeRepository { get; set; }

        public IRepository<SubjectNotas, long> SubjectNotasRepository { get; set; }

        public IRepository<StatusChange, long> StatusChangeRepository { get; set; }

        /// <summary>
        /// Each access resolves the repository from the container again, instead of holding it in a
        /// field.
        /// </summary>
        private IRepository<DynamicEntityProperty> _dynamicEntityPropertyRepository => GetService<IRepository<DynamicEntityProperty>>();

        private IRepository<DynamicEntityPropertyValue, long> _dynamicItemValueRepository => GetService<IRepository<DynamicEntityPropertyValue, long>>();

        private IRepository<DynamicProperty> _dynamicPropertyRepository => GetService<IRepository<DynamicProperty>>();

        private IRepository<DynamicPropertyValue, long> _dynamicPropertyValueRepository => GetService<IRepository<DynamicPropertyValue, long>>();

        public DynamicFormHelpers DynamicFormHelpers { get; set; }

        public ITempFileCacheManager TempFileCacheManager { get; set; }

        public IBinaryObjectManager BinaryObjectManager { get; set; }

        public Timing.ITimeZoneService TimeZoneService { get; set; }

        public RiskAssessmentJobLauncher RiskAssessmentJobLauncher { get; set; }

        public PersonPrefsService PersonPrefsService { get; set; }

        public ComplianceDbContextProvider ComplianceDbContextProvider { get; set; }

        public ICommonsApplicationService CommonsAppService { get; set; }

        /// <summary>
        /// Returns rather than throws the validation exception with a localized message, so the
        /// caller decides when to throw it.
        /// </summary>
        private Exception BindInvalidErrors(IList<ValidationResult> validationResults)
        {
            return new AbpValidationException(L("InvalidFormData"), validationResults);
        }

        /// <summary>
        /// The main address of a customer changed: its risk is assessed again against its matrix.
        /// </summary>
        private Task ExecuteMainDomicilioUpdatedWorker(Customer customer, int? tenantId)
        {
            // MatrixConfigurationId.Value throws when the customer has no matrix. Without a given
            // tenant, the customer's own tenant is used. The job is only queued, so the returned
            // task is already complete.
            RiskAssessmentJobLauncher.LaunchEntityBackgroundJob(tenantId ?? customer.TenantId, AbpSession.GetUserId(), customer.MatrixConfigurationId.Value, customer.Id);
            return Task.CompletedTask;
        }

        private Task ExecuteMainDomicilioUpdatedWorker(Supplier supplier, int? tenantId)
        {
            // Same as the customer overload: a supplier without a matrix throws here.
            RiskAssessmentJobLauncher.LaunchEntityBackgroundJob(tenantId ?? supplier.TenantId, AbpSession.GetUserId(), supplier.MatrixConfigurationId.Value, supplier.Id);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An activity of the person of a customer changed (the changes named): the customer's risk is assessed again.
        /// </summary>
        private Task ExecutePersonActividadCreatedOrUpdatedWorker(Customer customer, PersonActividad actividad, List<string> changes)
        {
            // A null customer starts no job; otherwise every call queues a full reassessment in
            // the customer's own tenant.
            if (customer != null)
            {
                RiskAssessmentJobLauncher.LaunchEntityBackgroundJob(customer.TenantId, AbpSession.GetUserId(), customer.MatrixConfigurationId.Value, customer.Id);
            }

            return Task.CompletedTask;
        }

        private Task ExecutePersonActividadCreatedOrUpdatedWorker(Supplier supplier, PersonActividad actividad, List<string> changes)
        {
            // Same rule for a supplier: null starts nothing, and otherwise a reassessment is
            // queued.
            if (supplier != null)
            {
                RiskAssessmentJobLauncher.LaunchEntityBackgroundJob(supplier.TenantId, AbpSession.GetUserId(), supplier.MatrixConfigurationId.Value, supplier.Id);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A supplier can become a customer while its person is no customer of the tenant.
        /// </summary>
        private async Task<bool> ExecuteConvertSupplierToCustomerWorker(Supplier supplier)
        {
            // Both the person id and PersonIdTenantId must match. A customer with the same person
            // id but another PersonIdTenantId does not block the conversion.
            return !await CustomerRepository.GetAll().AnyAsync(c => c.PersonId == supplier.PersonId && c.PersonIdTenantId == supplier.PersonIdTenantId);
        }

        /// <summary>
        /// The customers of the supplier's person.
        /// </summary>
        private async Task<List<CustomerDto>> GetAssociatedSupplier(Supplier supplier)
        {
            // Uses the same person match as the conversion check, so this list is non-empty
            // exactly when conversion is refused.
            var customers = await CustomerRepository.GetAll().Where(c => c.PersonId == supplier.PersonId && c.PersonIdTenantId == supplier.PersonIdTenantId).ToListAsync();
            return ObjectMapper.Map<List<CustomerDto>>(customers);
        }

        /// <summary>
        /// The due diligence screen of a supplier: its last process (handed to setProcess: result, id, type, status,
        /// provider, request date, the name of the user who asked for it and whether it is recorded), its matrix, the
        /// process's steps, the due diligence tree, the general and suspension texts, whether a process can be asked,
        /// the document types of its risk level, the associated customers' count, the templates of the denegation
        /// documents and the text of each copy.
        /// </summary>
        private async Task<(DueDilligenceProcess, MatrixConfiguration, List<DueDilligenceProcessStep>, string, string, string, bool, List<DefinedDocument>, int, List<Descriptive>, Dictionary<DDPCopyType, string>)> GetDueDilligenceScreen(
            Supplier supplier, List<CustomerDto> associatedCustomersList,
            Action<(DueDilligenceProcessResult?, long?, DueDilligenceProcessType?, int?, long?, DateTime?, string, bool)> setProcess)
        {
            // The latest process is the one with the newest StartTime whose ProcessId is the
            // supplier's id. When there is none, every process-dependent part falls back to null
            // or empty.
            var process = await DueDilligenceProcessRepository.GetAll().Where(p => p.ProcessId == supplier.Id).OrderByDescending(p => p.StartTime).FirstOrDefaultAsync();
            // A supplier without a matrix gets a null matrix, and so a null setup text.
            var matrix = supplier.MatrixConfigurationId == null ? null : await MatrixConfigurationRepository.FirstOrDefaultAsync(supplier.MatrixConfigurationId.Value);
            // Steps come back in Sequence order; with no process the list is empty, not null.
            var steps = process == null
                ? new List<DueDilligenceProcessStep>()
                : await GetService<IRepository<DueDilligenceProcessStep, long>>().GetAll().Where(s => s.DueDilligenceProcessId == process.Id).OrderBy(s => s.Sequence).ToListAsync();
            // The requesting user is the supplier's creator, not whoever started the process; a
            // null creator gives a null name.
            var requestUser = supplier.CreatorUserId == null ? null : await UserManager.GetUserByIdAsync(supplier.CreatorUserId.Value);

            // The process fields reach the caller through this callback before the rest is loaded.
            // All of them are null without a process, and the last flag is true only for a
            // non-empty RecordProject.
            setProcess((process?.Result, process?.Id, process?.ProcessType, process?.Status, process?.ProviderId, process?.RequestDate, requestUser?.UserName, !string.IsNullOrEmpty(process?.RecordProject)));

            // PersonId.Value throws when the supplier has no person.
            var personFormData = await DynamicFormHelpers.GetDynFormDataAsync(await PersonRepository.FirstOrDefaultAsync(supplier.PersonId.Value));
            // The risk level is worked out from the 'Perfil' value of the person's dynamic form
            // data together with WsRiskLevel.Low.
            var riskLevel = await DynamicFormHelpers.GetRiskLevel(WsRiskLevel.Low, personFormData.GetData<string>("Perfil"));
            var templates = await DynamicFormHelpers.GetValuesForItemAsync(riskLevel, "DENEGATION_DOCTYPE");
            // Each DDPCopyType whose name equals some template's Code maps to the first such
            // template's Name; types with no match are left out. If the templates hold two codes
            // and only one is a DDPCopyType name, the dictionary gets one entry.
            var copies = Enum.GetValues<DDPCopyType>()
                .Select(t => (Type: t, Template: templates.FirstOrDefault(d => d.Code == t.ToString())))
                .Where(t => t.Template != null)
                .ToDictionary(t => t.Type, t => t.Template.Name);

            // The request flag is true when there is no process or the last one is not Finished.
            // Document types are read for the same risk level as the templates.
            return (process, matrix, steps, matrix?.DueDilligenceSetup?.Json, process?.Description, process?.CancelNotes,
                process == null || process.Status != (int)DueDilligenceProcessStatus.Finished,
                await DefinedDocumentRepository.GetDocumentTypesAsync(riskLevel), associatedCustomersList.Count, templates, copies);
        }

        /// <summary>
        /// The persons (customers or suppliers, as entityType says) whose document number or names hold the text.
        /// </summary>
        private IQueryable<Person> CalculateListFilterPersonsFrom(IQueryable<Person> persons, string searchText, string entityType)
        {
            // The entity type chooses the IsCustomer or IsSupplier flag; any other value filters
            // by text only.
            return FilterPersonsByText(persons, searchText)
                .WhereIf(entityType == nameof(Customer), p => p.IsCustomer)
                .WhereIf(entityType == nameof(Supplier), p => p.IsSupplier);
        }

        private IQueryable<Person> CalculateListFilterPersonsFrom(IQueryable<Supplier> suppliers, string searchText)
        {
            // Keeps the persons that have at least one supplier in the given query, then applies
            // the same text filter.
            return FilterPersonsByText(PersonRepository.GetAll().Where(p => suppliers.Any(s => s.PersonId == p.Id)), searchText);
        }

        private static IQueryable<Person> FilterPersonsByText(IQueryable<Person> persons, string searchText)
        {
            // The text is trimmed first, so null, empty or all-space text adds no filter. For
            // example, ' 1234 ' matches any person whose document number, first names or last
            // names contain 1234.
            var text = searchText?.Trim();
            return persons.WhereIf(!string.IsNullOrEmpty(text), p => p.DocumentNumber.Contains(text) || p.FirstNames.Contains(text) || p.LastNames.Contains(text));
        }

        /// <summary>
        /// The company shown for the persons of no company of the group.
        /// </summary>
        private int? CompanyIdForCos()
        {
            // The context comes from the provider and is disposed when the block ends.
            using (var db = ComplianceDbContextProvider.GetDbContext())
            {
                // The company is found by the name in PlatformConsts.COSName. The int? cast makes
                // FirstOrDefault give null rather than 0 when no company has that name.
                return db.Companys.Where(c => c.Name == Platform.PlatformConsts.COSName).Select(c => (int?)c.Id).FirstOrDefault();
            }
        }

        /// <summary>
        /// The roles of the current user.
        /// </summary>
        private async Task<(List<UserRole> AllRoles, long UserId)> FilterUserRolesAsync()
        {
            var user = await GetCurrentUserAsync();
            // Only role names are read; the id in the result comes from the same user, so both
            // parts agree.
            var roleNames = await UserManager.GetRolesAsync(user);
            return (roleNames.Select(r => new UserRole { RoleName = r }).ToList(), user.Id);
        }

        private class UserRole
        {
            public string RoleName { get; set; }
        }

        /// <summary>
        /// Packs the token, name and type into a FileDto unchanged.
        /// </summary>
        private FileDto GetRegistrationFileDto(string token, string name, string type)
        {
            return new FileDto
            {
                FileToken = token,
                FileName = name,
                FileType = type
            };
        }
    }
}
