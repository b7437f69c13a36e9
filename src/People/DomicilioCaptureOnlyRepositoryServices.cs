/*
 * Describes the import columns of the address repository and pairs it with
 * DomicilioCaptureOnlyDataServices. GetColumnsOptionsAsync loads companies, countries, provinces
 * and identification types from the injected repositories on each call, turning them into id/name
 * lists for four reference columns. It then adds plain text columns for the address parts and a
 * Yes/No enum for the secondary-address flag. DoesServiceRepositoryAsync accepts only the address
 * repository name, and GetRepositoryDataServiceType names DomicilioCaptureOnlyDataServices.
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
    public class DomicilioCaptureOnlyRepositoryServices : RepositoryServices, ITransientDependency
    {
        /// <summary>
        /// Sources for the reference lists, queried afresh on each GetColumnsOptionsAsync call.
        /// </summary>
        private readonly IRepository<IdentificationType, long> _identificationTypeRepository;
        private readonly IRepository<Commons.Empresa> _empresaRepository;
        private readonly IRepository<Commons.Pais, long> _paisRepository;
        private readonly IRepository<Commons.Provincia, long> _provinciaRepository;

        public DomicilioCaptureOnlyRepositoryServices(
            IRepository<IdentificationType, long> identificationTypeRepository,
            IRepository<Commons.Empresa> empresaRepository,
            IRepository<Commons.Pais, long> paisRepository,
            IRepository<Commons.Provincia, long> provinciaRepository)
        {
            _identificationTypeRepository = identificationTypeRepository;
            _empresaRepository = empresaRepository;
            _paisRepository = paisRepository;
            _provinciaRepository = provinciaRepository;
            // L() resolves against this source for the Yes/No labels.
            LocalizationSourceName = ComplianceConsts.ApplicationName;
        }

        public async override Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var result = new List<RepositoryColumnOptions>();
            // option is rebuilt as a fresh object for each column before being added.
            var option = default(RepositoryColumnOptions);

            // Company ids are int but offered as long; DomicilioCaptureOnlyDataServices reads the
            // column back with ToInt.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsEmpresaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CommonsEmpresaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _empresaRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Nombre }).ToList()
            };

            result.Add(option);

            // Country ids are read back with ToLong into PaisId.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsPaisId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CommonsPaisId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _paisRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.PaisName }).ToList()
            };

            result.Add(option);

            // Only provinces whose country name equals LocalizationConst.OwnCountryName are
            // listed, so this column offers one country's provinces whatever country the row
            // names.
            option = new RepositoryColumnOptions
            {
                ColumnName = "CommonsProvinciaId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CommonsProvinciaId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _provinciaRepository.GetAllListAsync(x => x.Pais.PaisName == LocalizationConst.OwnCountryName)).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.ProvinciaName }).ToList()
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "PersonId",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.PersonId"),
                ColumnType = ColumnType.Reference,
                EntityList = (await _identificationTypeRepository.GetAllListAsync()).Select(x => new NameIdDto<long> { Id = x.Id, Name = x.Name}).ToList()
            };

            result.Add(option);

            // City, country, district and province also travel as free text beside the reference
            // ids, and Upsert stores both forms.
            option = new RepositoryColumnOptions
            {
                ColumnName = "City",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.City"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Country",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.Country"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "District",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.District"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Province",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.Province"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // Street name and number are the columns Upsert matches on, after trimming, to find an
            // existing address.
            option = new RepositoryColumnOptions
            {
                ColumnName = "PrimaryStreetName",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.PrimaryStreetName"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "PrimaryStreetNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.PrimaryStreetNumber"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // The secondary street, the floor and apartment, the geolocation and the country-level
            // names are offered as text columns.
            option = new RepositoryColumnOptions
            {
                ColumnName = "SecundaryStreetName",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.SecundaryStreetName"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "SecundaryStreetNumber",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.SecundaryStreetNumber"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "FloorAndApartment",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.FloorAndApartment"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // The postal code is trimmed by Upsert and stored as text.
            option = new RepositoryColumnOptions
            {
                ColumnName = "PostalCode",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.PostalCode"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "Geolocation",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.Geolocation"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "CountryLevel1Name",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CountryLevel1Name"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "CountryLevel2Name",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CountryLevel2Name"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            option = new RepositoryColumnOptions
            {
                ColumnName = "CountryLevel3Name",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.CountryLevel3Name"),
                ColumnType = ColumnType.Text
            };

            result.Add(option);

            // A Yes/No enum that Upsert reads through ToOption, where Yes counts as true.
            option = new RepositoryColumnOptions
            {
                ColumnName = "IsSecondaryDomicile",
                ColumnNameDisplay = LocalizationManager.GetString("Peltafen.Compliance", "Domicilio.IsSecondaryDomicile"),
                ColumnType = ColumnType.Enum,
                EnumOptions = new List<string> { L("Yes"), L("No") }
            };

            result.Add(option);

            // The columns come back in the order they were added.
            return result;
        }

        /// <summary>
        /// Only the address repository is served here.
        /// </summary>
        public override Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // An exact, case-sensitive match on EntityNames.Domicilio; null gives false.
            return Task.FromResult(repositoryName == EntityNames.Domicilio);
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Returned without looking at repositoryName.
            return typeof(DomicilioCaptureOnlyDataServices);
        }
    }
}
