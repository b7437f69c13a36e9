/*
 * Application service contract for documents: test question definitions, document definitions
 * through their steps from draft to publication, reading and assessing documents, document types
 * with their users, and distribution by level and organization unit. Queries take paged and sorted
 * inputs and return paged results, and each search has an Excel counterpart that takes the same
 * input and returns a FileDto.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Microsoft.AspNetCore.Http;
using Peltafen.Compliance.Documents.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations.Dto;

namespace Peltafen.Compliance.Documents
{
    public interface IDocumentAppService : IApplicationService
    {
        Task CreateOrUpdateDocumentTestDefinition(long documentId, List<DocumentTestQuestionDefinitionDto> input);

        /// <summary>
        /// The only synchronous member; returns the questions of the document as a plain list, not
        /// a paged one.
        /// </summary>
        ListResultDto<DocumentTestQuestionDefinitionDto> GetDocumentTestDefinition(long documentId);

        Task<DocumentDefinitionDto> CreateOrUpdateDocument(CreateOrUpdateDocumentInput input);

        Task DeleteDocument(EntityDto<long> input);

        Task<PagedResultDto<DocumentDefinitionDto>> FindDocumentDefinitions(GetDocumentDefinitionsInputDto input);

        Task<FileDto> FindDocumentDefinitionsToExcel(GetDocumentDefinitionsInputDto input);

        Task<DocumentDefinitionDto> EditDocument(GetDocumentDefinitionDto input);

        Task SendDocumentToPublish(long documentDefinitionId);

        Task PublishDocument(long documentDefinitionId);

        Task ValidateDocument(long documentDefinitionId);

        Task RejectValidationDocument(long documentDefinitionId);

        /// <summary>
        /// mandatoryTest may be left out and is then false.
        /// </summary>
        Task SendDocumentToValidate(long documentDefinitionId, bool mandatoryTest = false);

        Task<DocumentDefinitionDto> NewDocumentVersion(NewDocumentVersionInputDto input);

        Task<string> SaveDocument(IFormCollection content, string filename, string id);

        Task<PagedResultDto<DocumentDto>> FindDocuments(GetDocumentsInputDto input);

        Task<FileDto> FindDocumentsToExcel(GetDocumentsInputDto input);

        Task<DocumentDefinitionAndDocumentDto> ReadDocument(GetDocumentDefinitionDto input);

        Task SaveAssessment(List<AnswerSelectedInputDto> input, long documentId);

        Task<PagedResultDto<DocumentTypeDto>> GetDocumentTypesToUsers(PagedAndSortedInputDto input);

        Task<PagedResultDto<DocumentTypeDto>> GetDocumentTypes(PagedAndSortedInputDto input);

        Task<DocumentTypeDto> GetDocumentType(long Id);

        Task CreateOrUpdateDocumentType(CreateOrUpdateDocumentTypeInput input);

        Task<PagedResultDto<UserDocumentTypeDto>> DocumentTypeUsersToSelect(UsersInputDto input);

        Task CreateOrUpdateDistribution(DistributionInputDto input);

        /// <summary>
        /// Distribution is read back here as level entities, but as plain strings for organization
        /// units.
        /// </summary>
        Task<ListResultDto<DocumentDistributionLevel>> GetDistributionLevels(long documentId);

        Task<ListResultDto<string>> GetDistributionOu(long documentId);

        Task<ListResultDto<OrganizationUnitDto>> GetOrganizationUnits();

        Task<PagedResultDto<LevelDto>> FindLevels(PagedAndFilteredInputDto input);
    }
}
