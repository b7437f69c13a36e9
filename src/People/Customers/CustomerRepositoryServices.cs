/*
 * Describes the import columns of the customer repository and pairs that repository with
 * CustomerDataServices. GetColumnsOptionsAsync returns column descriptors in a fixed order. Each
 * has a name, a localized label and a type, plus an option list for enum and drop-down columns or
 * an id/name list for reference columns. Those lists are read from the injected repositories on
 * every call. DoesServiceRepositoryAsync claims the repository by exact name, and
 * GetRepositoryDataServiceType names CustomerDataServices as its data service type.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Localization;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Parameterization.Geo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.People.Customers
{
    public class CustomerRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Repositories behind the reference and enum lists, injected per instance because the
        /// class is registered as transient.
        /// </summary>
        private readonly IRepository<Country, long> _countryRepository;
        private readonly IRepository<Pais, long> _paisRepository;
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Sucursal> _sucursalRepository;
        private readonly IRepository<Descriptive, long> _descriptiveRepository;
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;
        private readonly IRepository<User, long> _userRepository;

        public CustomerRepositoryServices(
            IRepository<Country, long> countryPrepository,
            IRepository<Pais, long> paisRepository,
            IRepository<Commons.Empresa> empresaRepository,
            IRepository<Sucursal> sucursalRepository,
            IRepository<Descriptive, long> descriptiveRepository,
            IRepository<IdentificationType, long> identificationTypeRepository,
            IRepository<User, long> userRepository)
        {
            _countryRepository = countryPrepository;
            _paisRepository = paisRepository;
            _empresaRepository = empresaRepository;
            _sucursalRepository = sucursalRepository;
            _descriptiveRepository = descriptiveRepository;
            _identificationTypeRepository = identificationTypeRepository;
            _userRepository = userRepository;
            // L() resolves against this source for the Yes/No, client-type, condominio and custom
            // option labels.
            LocalizationSourceName = ComplianceConsts.ApplicationName;
        }

        /// <summary>
        /// The queries run one after another on each call, so the lists reflect the tables at call
        /// time.
        /// </summary>
        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            // option is rebuilt as a fresh object for each column, so the list never holds the
            // same instance twice.
            var option = default(RepositoryColumnOptions);

            // The identification types are loaded once and feed both EnumOptions and EnumColors,
            // so the i-th color belongs to the i-th name. CustomerDataServices resolves the
            // imported name back to a type id.
            var identificationTypes = await _identificationTypeRepository.GetAllListAsync();
            // Each color is rendered in HTML form, with every "#FF" in it replaced by "#".
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationType",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.IdentificationType"),
                ColumnType = ColumnType.Enum,
                EnumOptions = identificationTypes.Select(x => x.Name).ToList(),
                EnumColors = identificationTypes.Select(x => x.Color.ToHtml().Replace("#FF", "#")).ToList()
            };
            result.Add(option);

            // Free-text columns carry only a name, a label and the Text type, with no option list.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.IdentificationNumber"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "BusinessName",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.BusinessName"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "BusinessCommercialTradeName",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.BusinessCommercialTradeName"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "BusinessSocialOrCorporateObject",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.BusinessSocialOrCorporateObject"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            // Yes/No enum columns take their labels from L(), so the accepted text depends on the
            // localization source.
            option = new RepositoryColumnOptions
            {
                ColumnName = "PEPsOwnerOrLegalRepresentative",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.PEPsOwnerOrLegalRepresentative"),
                ColumnType = ColumnType.Enum,
                EnumOptions = new List<string> { L("Yes"), L("No") }
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Nationality",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.Nationality"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            // The Status options are plain, untranslated strings, the same pair
            // CustomerDataServices passes to ToOption. The two lists stay in step only while both
            // keep this text and order.
            option = new RepositoryColumnOptions
            {
                ColumnName = "Status",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "ClienteStatus"),
                ColumnType = ColumnType.Enum,
                EnumOptions = new List<string> { "Pending", "Active" }
            };
            result.Add(option);

            // The client-type options are the localized labels CustomerDataServices compares
            // against. Their order fixes the stored index, with the first option stored as 0.
            option = new RepositoryColumnOptions
            {
                ColumnName = "ClientType",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "ClientType"),
                ColumnType = ColumnType.Enum,
                EnumOptions = new List<string> { L("ClientTypeUnicTime"), L("Permanent") }
            };
            result.Add(option);

            // Reference columns pass id/name pairs: the imported cell carries the id, and the name
            // labels it.
            option = new RepositoryColumnOptions
            {
                ColumnName = "PaisId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.PaisId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _paisRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.PaisName }).ToList()
            };
            result.Add(option);

            // Companies have int keys but are listed as NameIdDto<long>. CustomerDataServices
            // converts the imported value back with ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };
            result.Add(option);

            // Branch ids are read back with ToInt into SucursalId by CustomerDataServices.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsSucursalId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.CommonsSucursalId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _sucursalRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.BranchOfficeName }).ToList()
            };
            result.Add(option);

            // Only descriptives in the OrigenClientes partition are offered.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsDescriptiveId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Customer.CommonsDescriptiveId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _descriptiveRepository.GetAllListAsync(x => x.PartitionKey == DescriptiveTypes.OrigenClientes)).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };
            result.Add(option);

            // Date columns declare only their type.
            option = new RepositoryColumnOptions() 
            { 
                ColumnName = "RelationDueDate", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CustomerDueDate"), 
                ColumnType = ColumnType.Date 
            };
            result.Add(option);

            option = new RepositoryColumnOptions() 
            { 
                ColumnName = "ExecutionDueDate", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "ExecutionDueDate"), 
                ColumnType = ColumnType.Date 
            };
            result.Add(option);

            // Numeric and alphanumeric columns likewise carry only a type and no option list.
            option = new RepositoryColumnOptions 
            { 
                ColumnName = "CashOperations", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CashOperations"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "TechnologyCategory", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "TechnologyCategory"), 
                ColumnType = ColumnType.Alphanumeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "EmployeesQuantity",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "NumberOfEmployees"),
                ColumnType = ColumnType.Numeric
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "AnnualBilling", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "AnnualBilling"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "FoundationYear", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "FoundationYear"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            // This label comes from L() directly rather than LocalizationManager.GetString, while
            // other columns take their labels from the Peltafen.Compliance source.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CondominioFiscal",
                ColumnNameDisplay = L("RelationIsTaxCondominio"),
                ColumnType = ColumnType.Enum,
                EnumOptions = new List<string> { L("Yes"), L("No") }
            };
            result.Add(option);

            // The four custom drop-down columns share one pair of localized options and use the
            // DropDownList type rather than Enum.
            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomDropDownList1", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomDropDownList1"), 
                ColumnType = ColumnType.DropDownList, 
                EnumOptions = new List<string> { L("LocalizationCustomDropDownListOpt1"), L("LocalizationCustomDropDownListOpt2") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomDropDownList2", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomDropDownList2"), 
                ColumnType = ColumnType.DropDownList, 
                EnumOptions = new List<string> { L("LocalizationCustomDropDownListOpt1"), L("LocalizationCustomDropDownListOpt2") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomDropDownList3", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomDropDownList3"), 
                ColumnType = ColumnType.DropDownList, 
                EnumOptions = new List<string> { L("LocalizationCustomDropDownListOpt1"), L("LocalizationCustomDropDownListOpt2") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomDropDownList4", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomDropDownList4"), 
                ColumnType = ColumnType.DropDownList, 
                EnumOptions = new List<string> { L("LocalizationCustomDropDownListOpt1"), L("LocalizationCustomDropDownListOpt2") } 
            };
            result.Add(option);

            // The custom boolean columns are Yes/No enums whose labels come from L().
            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomBool1", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomBool1"), 
                ColumnType = ColumnType.Enum, 
                EnumOptions = new List<string> { L("Yes"), L("No") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomBool2", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomBool2"), 
                ColumnType = ColumnType.Enum, 
                EnumOptions = new List<string> { L("Yes"), L("No") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomBool4", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomBool4"), 
                ColumnType = ColumnType.Enum, 
                EnumOptions = new List<string> { L("Yes"), L("No") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomBool5", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomBool5"), 
                ColumnType = ColumnType.Enum, 
                EnumOptions = new List<string> { L("Yes"), L("No") } 
            };
            result.Add(option);

            // The custom number and text columns follow, four of each, carrying only a type.
            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomNumber1", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomNumber1"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomNumber2", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomNumber2"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomNumber3", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomNumber3"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomNumber4", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomNumber4"), 
                ColumnType = ColumnType.Numeric 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomText1", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomText1"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomText2", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomText2"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomText3", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomText3"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "LocalizationCustomText4", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "LocalizationCustomText4"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            // The list keeps the order in which the columns were added.
            return result;
        }

        /// <summary>
        /// Only the customer repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive comparison with EntityNames.Customer; any other name, or
            // null, yields false.
            return Task.FromResult(repositoryName == EntityNames.Customer);
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // repositoryName is not checked here, so this pairing applies only to names that
            // DoesServiceRepositoryAsync accepts.
            return typeof(CustomerDataServices);
        }
    }
}
