/*
 * Describes the import columns of the corporate-structure repository and pairs it with
 * CorporateStructureCaptureOnlyDataServices. GetColumnsOptionsAsync loads companies, capacity
 * descriptives and identification types from the injected repositories on each call, as id/name
 * lists for three reference columns. It then adds text columns for the identification number and
 * the member name. The repository is accepted only by exact name.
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

namespace Peltafen.Compliance.People.Structures
{
    public class CorporateStructureCaptureOnlyRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Sources for the three reference lists.
        /// </summary>
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Commons.Descriptive, long> _commonsDescriptiveRepository;
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;

        public CorporateStructureCaptureOnlyRepositoryServices(
            IRepository<Commons.Empresa> empresaRepository,
            IRepository<Commons.Descriptive, long> descriptiveRepository,
            IRepository<IdentificationType, long> identificationTypeRepository)
        {
            _empresaRepository = empresaRepository;
            _commonsDescriptiveRepository = descriptiveRepository;
            _identificationTypeRepository = identificationTypeRepository;
        }

        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            var option = default(RepositoryColumnOptions);

            // Company ids are int but offered as long; Upsert reads the column back with ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CorporateStructure.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };
            result.Add(option);

            // Only descriptives of the CapaciadadOJurisdiccion partition are offered; Upsert turns
            // the chosen id into the descriptive's name.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsDescriptiveId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CorporateStructure.CommonsDescriptiveId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _commonsDescriptiveRepository.GetAllListAsync(x => x.PartitionKey == Commons.DescriptiveTypes.CapaciadadOJurisdiccion)).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };
            result.Add(option);

            // Offered by id; Upsert parses it with ToLong and requires a value.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationTypeId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CorporateStructure.IdentificationTypeId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _identificationTypeRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };
            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CorporateStructure.IdentificationNumber"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // The column is Name, labelled with the ClientName key; its trimmed value finds an
            // existing member.
            option = new RepositoryColumnOptions
            {
                ColumnName = "Name",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "CorporateStructure.ClientName"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            // The columns come back in the order they were added.
            return result;
        }

        /// <summary>
        /// Only the corporate structure repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive match on EntityNames.CorporateStructure; null gives false.
            return Task.FromResult(repositoryName == EntityNames.CorporateStructure);
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Returned without looking at repositoryName.
            return typeof(CorporateStructureCaptureOnlyDataServices);
        }
    }
}
