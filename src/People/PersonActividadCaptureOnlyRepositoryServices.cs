/*
 * Describes the import columns for person activities and pairs the repository with
 * PersonActividadCaptureOnlyDataServices. GetColumnsOptionsAsync builds reference lists for
 * company, descriptive and identification type from the injected repositories on each call. It
 * then adds text columns for the identification number and the activity code, name and type. The
 * repository is accepted only by exact name.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Localization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peltafen.Compliance.People
{
    public class PersonActividadCaptureOnlyRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Sources for the three reference lists.
        /// </summary>
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Commons.Descriptive, long> _descriptiveRepository;

        public PersonActividadCaptureOnlyRepositoryServices(
            IRepository<IdentificationType, long> identificationTypeRepository, 
            IRepository<Commons.Empresa> empresaRepository, 
            IRepository<Commons.Descriptive, long> descriptiveRepository)
        {
            _identificationTypeRepository = identificationTypeRepository;
            _empresaRepository = empresaRepository;
            _descriptiveRepository = descriptiveRepository;
        }

        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            var option = default(RepositoryColumnOptions);

            // Company ids are int but offered as long; Upsert reads the column back with ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };

            result.Add(option);

            // Only descriptives of the CanalesDistribucion partition are offered; Upsert stores
            // the chosen id as DescriptiveId.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsDescriptiveId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.CommonsDescriptiveId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _descriptiveRepository.GetAllListAsync(x=>x.PartitionKey==Commons.DescriptiveTypes.CanalesDistribucion)).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };

            result.Add(option);
            
            // Identification types are offered by id here, unlike the customer import, which takes
            // the type name. Upsert parses this id with ToLong and requires a value.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationTypeId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.IdentificationTypeId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _identificationTypeRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name }).ToList()
            };

            result.Add(option);

            // Upsert trims the number before the person lookup.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IdentificationNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.IdentificationNumber"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // The activity code is the key that finds an existing activity of the person.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CodigoActividad",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.CodigoActividad"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);


            // Name and type overwrite the stored values on every import of the same code.
            option = new RepositoryColumnOptions
            {
                ColumnName = "NombreActividad",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.NombreActividad"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);


            option = new RepositoryColumnOptions
            {
                ColumnName = "TipoActividad",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "PersonActividad.TipoActividad"),
                ColumnType = ColumnType.Text
            };
            result.Add(option);

            // The columns come back in the order they were added.
            return result;
        }

        /// <summary>
        /// Only the person activity repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive match on EntityNames.PersonActividad; null gives false.
            return Task.FromResult(repositoryName == EntityNames.PersonActividad);
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Returned without looking at repositoryName.
            return typeof(PersonActividadCaptureOnlyDataServices);
        }
    }
}
