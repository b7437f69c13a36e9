/*
 * The application service contract for data capture. It creates, edits, lists, exports and deletes
 * the import configurations of repositories, in plain-text and API forms. It also lists
 * repositories and their column options, and the option mappings of one column, for the mapping
 * screens. Every method is asynchronous.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Data.Capture
{
    public interface IDataCaptureApplicationService : IApplicationService
    {
        Task<PlainTextImportConfigurationEditInput> CreateOrUpdatePlainTextImportConfiguration(PlainTextImportConfigurationEditInput input);

        Task CreateOrUpdateApiImportConfiguration(ApiImportConfigurationEditInput input);

        Task<PagedResultDto<ImportConfigurationApiDto>> GetApiImportConfigurationForList(PagedSortedAndFilteredInputDto input);

        Task<ApiImportConfigurationEditDto> GetApiImportConfigurationForEdit(EntityDto<long> input);

        Task<FileDto> GetApiImportConfigurationDocFileDto(EntityDto<long> input);

        Task<FileDto> GetApiImportConfigurationJsonFileDto(EntityDto<long> input);

        Task DeleteImportConfiguration(EntityDto<long> input);

        Task DeleteImportConfigurationApi(EntityDto<long> input);

        Task<PlainTextImportConfigurationEditInput[]> GetPlainTextImportConfigurations(string repositoryName);

        Task<Repository[]> GetRepositories(GetRepositoriesInput input);

        Task<OptionMapping[]> GetRepositoryColumnOptionsMappings(string repositoryName, string columnName);

        Task<RepositoryColumnOptions[]> GetRepositoryColumnsOptions(string repositoryName);
    }
}
