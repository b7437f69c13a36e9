/*
 * Describes the import columns of the person repository and pairs it with PersonDataServices.
 * GetColumnsOptionsAsync loads companies, branches and identification types from the injected
 * repositories on each call, as id/name lists for three reference columns. It then adds a date
 * column for the birth date and text columns for the identification number, names and contact
 * data. The repository is accepted only by exact name.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Localization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.People
{
    public class PersonRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Sources for the three reference lists.
        /// </summary>
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Commons.Sucursal> _sucursalRepository;
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;

        public PersonRepositoryServices(
            IRepository<Commons.Empresa> empresaRepository,
            IRepository<Commons.Sucursal> sucursalRepository,
            IRepository<IdentificationType, long> identificationTypeRepository)
        {
            _empresaRepository = empresaRepository;
            _sucursalRepository = sucursalRepository;
            _identificationTypeRepository = identificationTypeRepository;
        }

        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            var option = default(RepositoryColumnOptions);

            // Company ids are int but offered as long; PersonDataServices converts the value with
            // ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };

            result.Add(option);                
            
            // Branch ids are read back with ToLong into SucursalId.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsSucursalId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.CommonsSucursalId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _sucursalRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.BranchOfficeName }).ToList()
            };

            result.Add(option);

            // Offered by id; PersonDataServices parses it with ToLong and requires a value.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationTypeId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.IdentificationTypeId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _identificationTypeRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };

            result.Add(option);

            // Together with the type and the company, the trimmed number identifies the person to
            // find or add.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.IdentificationNumber"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // Surname and name are stored as LastNames and FirstNames.
            option = new RepositoryColumnOptions
            {
                ColumnName = "Surname",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.Surname"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Name",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.Name"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // A date column; PersonDataServices converts it with ToDate and keeps the stored date
            // when that yields null.
            option = new RepositoryColumnOptions
            {
                ColumnName = "FechaNacimiento",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.FechaNacimiento"),
                ColumnType = ColumnType.Date
            };

            result.Add(option);

            // This column and the remaining text columns keep the stored value when Trimmed
            // returns null.
            option = new RepositoryColumnOptions
            {
                ColumnName = "ExternalCustomerNo",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.ExternalCustomerNo"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Nationality",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.Nationality"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Email",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.Email"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Phone",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "People.Phone"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // The columns come back in the order they were added.
            return result;
        }

        /// <summary>
        /// Only the person repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive match on EntityNames.Person; null gives false.
            return Task.FromResult(repositoryName == EntityNames.Person);
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Returned without looking at repositoryName.
            return typeof(PersonDataServices);
        }
    }
}
