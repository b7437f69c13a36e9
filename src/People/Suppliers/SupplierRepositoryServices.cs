/*
 * Describes the import columns of the supplier repository and pairs it with SupplierDataServices.
 * GetColumnsOptionsAsync builds an enum of identification type names with matching colors, then
 * text columns and a Yes/No enum. It adds reference columns for company, branch and origin
 * descriptive, loaded from the injected repositories on each call. DoesServiceRepositoryAsync
 * accepts only the supplier repository name, and GetRepositoryDataServiceType names
 * SupplierDataServices.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Localization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.People.Suppliers
{

    public class SupplierRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Sources for the reference lists and the identification-type enum.
        /// </summary>
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Commons.Sucursal> _sucursalRepository;
        private readonly IRepository<Commons.Descriptive, long> _descriptiveRepository;
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;

        public SupplierRepositoryServices(
            IRepository<Commons.Empresa> empresaRepository,
            IRepository<Commons.Sucursal> sucursalRepository,
            IRepository<Commons.Descriptive, long> descriptiveRepository,
            IRepository<IdentificationType, long> identificationTypeRepository)
        {
            _empresaRepository = empresaRepository;
            _sucursalRepository = sucursalRepository;
            _descriptiveRepository = descriptiveRepository;
            _identificationTypeRepository = identificationTypeRepository;
            // L() resolves against this source for the Yes/No labels.
            LocalizationSourceName = ComplianceConsts.ApplicationName;
        }

        /// <summary>
        /// Only the supplier repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive match on EntityNames.Supplier; null gives false.
            return Task.FromResult(repositoryName == EntityNames.Supplier);
        }

        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            var option = default(RepositoryColumnOptions);

            // Loaded once and used for both EnumOptions and EnumColors, so the i-th color belongs
            // to the i-th name. SupplierDataServices resolves the imported name back to a type id.
            var identificationTypes = await _identificationTypeRepository.GetAllListAsync();
            // Each color is rendered in HTML form, with every "#FF" in it replaced by "#".
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationType",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.IdentificationType"),
                ColumnType = ColumnType.Enum,
                EnumOptions = identificationTypes.Select(x => x.Name).ToList(),
                EnumColors = identificationTypes.Select(x => x.Color.ToHtml().Replace("#FF", "#")).ToList()
            };
            result.Add(option);

            // Upsert trims the number before finding or adding the person.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.IdentificationNumber"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "BusinessName", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.BusinessName"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "BusinessCommercialTradeName", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.BusinessCommercialTradeName"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "BusinessSocialOrCorporateObject", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.BusinessSocialOrCorporateObject"), 
                ColumnType = ColumnType.Text 
            };
            result.Add(option);

            // Yes/No enum labels come from L(), so the accepted text follows the localization
            // source.
            option = new RepositoryColumnOptions 
            { 
                ColumnName = "PEPsOwnerOrLegalRepresentative", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.PEPsOwnerOrLegalRepresentative"), 
                ColumnType = ColumnType.Enum, 
                EnumOptions = new List<string> { L("Yes"), L("No") } 
            };
            result.Add(option);

            option = new RepositoryColumnOptions 
            { 
                ColumnName = "Nationality", 
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.Nationality"), 
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            // Company ids are int but offered as long; SupplierDataServices reads the column back
            // with ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };
            result.Add(option);

            // Branch ids are read back with ToInt into the supplier's SucursalId.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsSucursalId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.CommonsSucursalId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _sucursalRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.BranchOfficeName }).ToList()
            };
            result.Add(option);

            // Only descriptives of the OrigenClientes partition are offered, the same partition
            // the customer columns use.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsDescriptiveId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Supplier.CommonsDescriptiveId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _descriptiveRepository.GetAllListAsync(x => x.PartitionKey == Commons.DescriptiveTypes.OrigenClientes)).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };
            result.Add(option);

            // The columns come back in the order they were added.
            return result;
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Returned without looking at repositoryName.
            return typeof(SupplierDataServices);
        }
    }

}
