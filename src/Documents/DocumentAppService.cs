/*
 * Serves the document-compliance workflow over ABP application services: it defines documents,
 * their versions and their test questions, moves definitions through validation and publication by
 * delegating to IDocumentManager, stores uploaded binaries, lists and exports definitions and
 * per-user documents, grades a reader's test answers, and manages document types and who receives
 * them. Most methods query repositories through LINQ that Entity Framework turns into SQL, and
 * they rely on the ambient unit of work to commit. Some methods call SaveChangesAsync early so
 * that the rows they changed are flushed before returning. The document-type methods repeat one
 * pattern. They match users to a type through the name of the level of their organization unit,
 * via DocumentDistributionLevel rows. When nobody matches and the type has an owner, they insert a
 * distribution level built from the owner's own level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Features;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Organizations;
using Abp.Web.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Documents.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Features;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.Storage;
using static Peltafen.Compliance.Documents.DocumentConsts;
using static Peltafen.Compliance.Shared.DocumentConsts;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// Each attribute lists several names and sets no require-all flag, so ABP accepts either
    /// module feature and either module permission here. The AbpAuthorize attributes on the methods
    /// are checked in addition to these class-level ones.
    /// </summary>
    [RequiresFeature(AppFeatures.TFTModule, AppFeatures.PycModule)]
    [AbpAuthorize(AppPermissions.TFTModule, AppPermissions.PycModule)]
    public class DocumentAppService : ComplianceAppServiceBase, IDocumentAppService
    {
        /// <summary>
        /// Domain manager that creates and modifies definitions and types and performs every state
        /// transition; this service only forwards ids and input to it.
        /// </summary>
        private readonly IDocumentManager _documentManager;
        private readonly UserManager _userManager;
        /// <summary>
        /// Builds the FileDto returned by the two Excel export methods, one for definitions and one
        /// for per-user documents.
        /// </summary>
        private readonly Export.IDocumentListExcelExporter _documentListExcelExporter;
        /// <summary>
        /// Test questions, each tied to one DocumentDefinition row through DocumentDefinitionId, so
        /// every version of a document carries its own question set.
        /// </summary>
        private readonly IRepository<DocumentTestQuestionDefinition, long> _testRepository;
        /// <summary>
        /// Possible answers to a test question, linked by DocumentTestQuestionId and flagged with
        /// CorrectAnswer.
        /// </summary>
        private readonly IRepository<DocumentTestAnswerDefinition, long> _testAnswersRepository;
        /// <summary>
        /// Document definitions; rows that share a DocumentId are versions of the same document,
        /// which the test-definition methods rely on to find the newest one.
        /// </summary>
        private readonly IRepository<DocumentDefinition, long> _documentDefinitionRepository;
        private readonly IRepository<DocumentType, long> _documentTypeRepository;
        /// <summary>
        /// Links a document type to a level name; users whose organization-unit level has that Name
        /// are treated as recipients of the type.
        /// </summary>
        private readonly IRepository<DocumentDistributionLevel, long> _documentDistributionLevelRepository;
        private readonly IRepository<DocumentDistributionOu, long> _documentDistributionOuRepository;
        /// <summary>
        /// Explicit user-to-document-type assignments, checked in addition to the level-name match
        /// when building recipient lists.
        /// </summary>
        private readonly IRepository<UserDocumentType, long> _userDocumentTypeRepository;
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;
        /// <summary>
        /// Extra details per organization unit; its LevelId points into the Level repository below,
        /// which is how a user's level name is reached.
        /// </summary>
        private readonly IRepository<OrganizationUnitDetails, long> _organizationUnitDetailsRepository;
        /// <summary>
        /// Membership rows between users and organization units; users without any membership still
        /// appear in the left-joined queries, with null level data.
        /// </summary>
        private readonly IRepository<UserOrganizationUnit, long> _userOrganizationRepository;
        private readonly IRepository<Level, long> _organizationUnitLevelRepository;
        /// <summary>
        /// Per-user document rows carrying UserId, DocumentDefinitionId, ProcessingStatus and
        /// DocumentState, as the reader-side methods use them.
        /// </summary>
        private readonly IRepository<Document, long> _documentRepository;
        /// <summary>
        /// A user's test records; each one points at a Test and stores the QuestionScore written by
        /// SaveAssessment.
        /// </summary>
        private readonly IRepository<UserTest, long> _userTestRepository;
        private readonly IRepository<UserTestAnswerSelected, long> _userTestAnswerSelectedRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        /// <summary>
        /// All dependencies come from ABP's dependency injection and are only stored; the
        /// constructor does no work of its own.
        /// </summary>
        public DocumentAppService(
            IDocumentManager documentManager,
            UserManager userManager,
            Export.IDocumentListExcelExporter documentListExcelExporter,
            IRepository<DocumentTestQuestionDefinition, long> testRepository,
            IRepository<DocumentTestAnswerDefinition, long> testAnswersRepository,
            IRepository<DocumentDefinition, long> documentDefinitionRepository,
            IRepository<DocumentType, long> documentTypeRepository,
            IRepository<DocumentDistributionLevel, long> documentDistributionLevelRepository,
            IRepository<DocumentDistributionOu, long> documentDistributionOuRepository,
            IRepository<UserDocumentType, long> userDocumentTypeRepository,
            IBinaryObjectManager binaryObjectManager,
            IRepository<OrganizationUnit, long> organizationUnitRepository,
            IRepository<OrganizationUnitDetails, long> organizationUnitDetailsRepository,
            IRepository<UserOrganizationUnit, long> userOrganizationRepository,
            IRepository<Level, long> organizationUnitLevelRepository,
            IRepository<Document, long> documentRepository,
            IRepository<UserTest, long> userTestRepository,
            IRepository<UserTestAnswerSelected, long> userTestAnswerSelectedRepository,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _documentManager = documentManager;
            _userManager = userManager;
            _documentListExcelExporter = documentListExcelExporter;
            _testRepository = testRepository;
            _testAnswersRepository = testAnswersRepository;
            _documentDefinitionRepository = documentDefinitionRepository;
            _documentTypeRepository = documentTypeRepository;
            _documentDistributionLevelRepository = documentDistributionLevelRepository;
            _documentDistributionOuRepository = documentDistributionOuRepository;
            _userDocumentTypeRepository = userDocumentTypeRepository;
            _binaryObjectManager = binaryObjectManager;
            _organizationUnitRepository = organizationUnitRepository;
            _organizationUnitDetailsRepository = organizationUnitDetailsRepository;
            _userOrganizationRepository = userOrganizationRepository;
            _organizationUnitLevelRepository = organizationUnitLevelRepository;
            _documentRepository = documentRepository;
            _userTestRepository = userTestRepository;
            _userTestAnswerSelectedRepository = userTestAnswerSelectedRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// Synchronises the question set of a document's newest version with the input list.
        /// Questions of that version whose ids are missing from the input are deleted, input items
        /// with a positive Id update existing questions, and the rest are inserted. Example: the
        /// newest version holds questions 10, 11 and 12, and the input has ids 10 and 0. Then 11
        /// and 12 are deleted, 10 is updated, and one new question is added. Answers are not
        /// touched here.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task CreateOrUpdateDocumentTestDefinition(long documentId, List<DocumentTestQuestionDefinitionDto> input)
        {
            // The parameter is used as a DocumentDefinition id; GetAsync throws when no such row
            // exists, so nothing below runs for an unknown id.
            var docDef = await _documentDefinitionRepository.GetAsync(documentId);
            // Gathers every version of the same document through the shared DocumentId; the
            // highest Id among them is taken below as the newest version.
            var docDefVersion = await _documentDefinitionRepository.GetAllListAsync(v => v.DocumentId == docDef.DocumentId);

            // The whole question table is loaded with ToList and filtered in memory. A question is
            // kept for deletion when it belongs to the newest version and its Id is not among the
            // input's positive ids. The query is deferred, so it runs when the loop enumerates it.
            var deletedQuestions = from q in _testRepository.GetAll().ToList() where q.DocumentDefinitionId == docDefVersion.Max(v=> v.Id) && !(from i in input where i.Id > 0 select i.Id).Contains(q.Id) select q;

            foreach (var deletedQuestion in deletedQuestions)
            {
                await _testRepository.DeleteAsync(deletedQuestion);
            }



            foreach (var definition in input)
            {
                // A positive Id marks an existing question to update; zero or a negative Id means
                // the item is new and gets inserted.
                if(definition.Id > 0)
                {
                    // GetAsync throws if the id is not found, which aborts the whole call with no
                    // partial flush, because the save happens only at the end.
                    var question = await _testRepository.GetAsync(definition.Id);

                    question.QuestionOrder = definition.QuestionOrder;
                    question.QuestionText = definition.QuestionText;
                    question.QuestionType = definition.QuestionType;
                    question.Points = definition.Points;
                    
                    await _testRepository.UpdateAsync(question);
                }
                else
                {
                    // New questions always attach to the newest version (highest Id), whichever
                    // version's id was passed in.
                    await _testRepository.InsertAsync(new DocumentTestQuestionDefinition
                    {
                        DocumentDefinitionId = docDefVersion.Max(v => v.Id),
                        QuestionOrder = definition.QuestionOrder,
                        QuestionText = definition.QuestionText,
                        QuestionType = definition.QuestionType,
                        Points = definition.Points
                    });
                }
            }

            // Flushes the deletes, updates and inserts now rather than waiting for the unit of
            // work to finish at the end of the request.
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the questions of the newest version of a document with their answers, ordered by
        /// QuestionOrder. Here documentId is compared with DocumentDefinition.DocumentId, the id
        /// that all versions share, not with a definition's own Id. Example: with versions 1 and 2
        /// defined, only the questions attached to the version 2 definition are returned. With no
        /// definitions or no questions, the list is empty.
        /// </summary>
        public ListResultDto<DocumentTestQuestionDefinitionDto> GetDocumentTestDefinition(long documentId)
        {
            // Joining each question to its definition is what exposes Version, so the newest
            // version can be chosen.
            var test =  from dtqd in _testRepository.GetAll()
                        join ddd in _documentDefinitionRepository.GetAll()
                        on dtqd.DocumentDefinitionId equals ddd.Id
                        
                        where ddd.DocumentId == documentId
                        orderby dtqd.QuestionOrder
                        group new { dtqd, ddd } by new { dtqd.Id, ddd.Version } into x
                        where x.Key.Version == _documentDefinitionRepository.GetAll().Where(d => d.DocumentId == documentId).Max(d => d.Version)
                        select x;

            // Materialises the selected question ids so the answer query can filter with an IN
            // list.
            List<long> questionIds = test.Select(q => q.Key.Id).ToList();

            // Stays deferred; it is only used inside the projection, where each question picks its
            // own answers by DocumentTestQuestionId.
            var answers = from ans in _testAnswersRepository.GetAll()
                          where questionIds.Contains(ans.DocumentTestQuestion.Id)
                          select ans;
            
            // Runs the grouped query a second time and builds one DTO per question, each with its
            // answer list attached; a question without answers gets an empty list.
            var res = test.Select(s=>new DocumentTestQuestionDefinitionDto
            {
                Id = s.Key.Id,
                DocumentDefinitionId = s.FirstOrDefault(y=>y.dtqd.Id == s.Key.Id).ddd.Id,
                QuestionOrder  = s.FirstOrDefault(y => y.dtqd.Id == s.Key.Id).dtqd.QuestionOrder,
                QuestionText = s.FirstOrDefault(y => y.dtqd.Id == s.Key.Id).dtqd.QuestionText,
                QuestionType = s.FirstOrDefault(y => y.dtqd.Id == s.Key.Id).dtqd.QuestionType,
                Points = s.FirstOrDefault(y => y.dtqd.Id == s.Key.Id).dtqd.Points,
                Answers = answers.Where(a=> a.DocumentTestQuestionId == s.Key.Id).Select(a=> new DocumentTestAnswerDto
                {
                    Id = a.Id,
                    AnswerVale = a.AnswerVale,
                    CorrectAnswer = a.CorrectAnswer,
                    DocumentTestQuestionId = a.DocumentTestQuestionId
                }).ToList()
            }).ToList();

            return new ListResultDto<DocumentTestQuestionDefinitionDto>(res);
        }

        /// <summary>
        /// Creates a definition when the input Id is zero and otherwise modifies the existing one;
        /// both paths hand every field to the domain manager and return the mapped result.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task<DocumentDefinitionDto> CreateOrUpdateDocument(CreateOrUpdateDocumentInput input)
        {
            if (input.DocumentDefinition.Id == 0)
            {

                // Only WEB-type input passes its Document content on creation; every other type
                // passes a one-byte zero array, so the manager never receives null content.
                DocumentDefinition documentDefinition = await _documentManager.CreateDocumentDefinition(input.DocumentDefinition.DocumentType, input.DocumentDefinition.Title, (input.DocumentDefinition.Type == DocumentConsts.DocumentType.WEB ? input.DocumentDefinition.Document : new byte[1] { 0x00 }), input.DocumentDefinition.MandatoryRead, input.DocumentDefinition.MandatoryTest, input.DocumentDefinition.PublicationDate, input.DocumentDefinition.ValidityDate, input.DocumentDefinition.ContinuousValidation, input.DocumentDefinition.AllowShare, input.DocumentDefinition.RequireComment, input.DocumentDefinition.RequireSignature, input.DocumentDefinition.NotifyPublication, input.DocumentDefinition.NotifyRevalidation, input.DocumentDefinition.Type);

                return ObjectMapper.Map<DocumentDefinitionDto>(documentDefinition);
            }
            else
            {

                // A null or empty File is replaced with the same one-byte zero array; otherwise
                // the uploaded bytes are passed to the manager.
                DocumentDefinition documentDefinition = await _documentManager.ModifyDocumentDefition(input.DocumentDefinition.Id, "", input.DocumentDefinition.DocumentType, input.DocumentDefinition.Title, ((input.DocumentDefinition.File == null || input.DocumentDefinition.File.Length == 0) ? new byte[1] { 0x00 } : input.DocumentDefinition.File), input.DocumentDefinition.MandatoryRead, input.DocumentDefinition.MandatoryTest, input.DocumentDefinition.PublicationDate, input.DocumentDefinition.ValidityDate, input.DocumentDefinition.ContinuousValidation, input.DocumentDefinition.AllowShare, input.DocumentDefinition.RequireComment, input.DocumentDefinition.RequireSignature, input.DocumentDefinition.NotifyPublication, input.DocumentDefinition.NotifyRevalidation, input.DocumentDefinition.Type);

                return ObjectMapper.Map<DocumentDefinitionDto>(documentDefinition);
            }

        }

        #region Soft delete definition
        /// <summary>
        /// Deletes a document through its root definition rather than the definition id passed in.
        /// The root is the definition whose Id equals the DocumentId shared by all versions.
        /// GetAsync throws for a missing row, so an unknown id ends in an exception rather than a
        /// silent no-op.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.PycModule_Administrator)]
        public async Task DeleteDocument(EntityDto<long> input)
        {
            DocumentDefinition doc = await _documentDefinitionRepository.GetAsync(input.Id);

            if (doc != null)
            {
                // DocumentId is passed to GetAsync as a definition id; this relies on the root
                // version's Id being the DocumentId shared by its versions.
                DocumentDefinition docRoot = await _documentDefinitionRepository.GetAsync(doc.DocumentId);

                if (docRoot != null)
                {
                    await _documentManager.DeleteDocument(docRoot.Id);
                }
            }            
        }
        #endregion

        #region Find
        /// <summary>
        /// Pages through definitions, optionally restricted to one document type. The count is
        /// taken before paging, so TotalCount covers every matching row. Example: with 45 matches
        /// and SkipCount 20, MaxResultCount 10, the result reports 45 and holds rows 21 to 30 in
        /// sort order.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.TFTModule_DocumentPublisher, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator)]
        public async Task<PagedResultDto<DocumentDefinitionDto>> FindDocumentDefinitions(GetDocumentDefinitionsInputDto input)
        {
            var query = _documentDefinitionRepository
                .GetAll();

            if (input.DocumentType.HasValue)
            {
                var filteredByDoc = from dd in query where dd.DocumentTypeId == input.DocumentType.Value select dd;
                query = filteredByDoc;
            }

            var count = await query.CountAsync();

            var documents = await query
                .OrderBy(input.Sorting ?? "id asc")
                .PageBy(input)
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentDefinitionDto>(u)).ToList();

            return new PagedResultDto<DocumentDefinitionDto>(
                count,
                documentListDtos
            );
        }

        /// <summary>
        /// Same filter and sort as FindDocumentDefinitions, but without paging, so the whole
        /// filtered set goes to the spreadsheet.
        /// </summary>
        [HttpPost]
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.TFTModule_DocumentPublisher, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator)]
        public async Task<FileDto> FindDocumentDefinitionsToExcel(GetDocumentDefinitionsInputDto input)
        {
            var query = _documentDefinitionRepository
                .GetAll();

            if (input.DocumentType.HasValue)
            {
                var filteredByDoc = from dd in query where dd.DocumentTypeId == input.DocumentType.Value select dd;
                query = filteredByDoc;
            }

            var documents = await query
                .OrderBy(input.Sorting ?? "id asc")
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentDefinitionDto>(u)).ToList();

            return _documentListExcelExporter.ExportDefinitionsToFile(documentListDtos);
        }

        /// <summary>
        /// Returns a definition for editing with its type's DocumentName filled in; GetAsync throws
        /// if either the definition or its type is missing.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task<DocumentDefinitionDto> EditDocument(GetDocumentDefinitionDto input)
        {
            DocumentDefinition document = await _documentDefinitionRepository.GetAsync(input.Id);
            DocumentType docType = await _documentTypeRepository.GetAsync(document.DocumentTypeId);
            DocumentDefinitionDto docDef = ObjectMapper.Map<DocumentDefinitionDto>(document);

            docDef.DocumentTypeName = docType.DocumentName;

            return docDef;
        }
        #endregion
        #region Manage states
        /// <summary>
        /// The transition methods below only forward the definition id to the manager, where the
        /// state rules live. Their attributes decide who may trigger each step: editors send,
        /// validators validate or reject, publishers publish.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task SendDocumentToPublish(long documentDefinitionId)
        {
            await _documentManager.SendDocumentToPublish(documentDefinitionId);
        }
        /// <summary>
        /// No Pyc permission is listed here, so at the method level only TFT administrators and
        /// publishers can publish.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentPublisher)]
        public async Task PublishDocument(long documentDefinitionId)
        {
            await _documentManager.PublishDocument(documentDefinitionId);
        }
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator)]
        public async Task ValidateDocument(long documentDefinitionId)
        {
            await _documentManager.ValidateDocument(documentDefinitionId);
        }
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator)]
        public async Task RejectValidationDocument(long documentDefinitionId)
        {
            await _documentManager.RejectDocument(documentDefinitionId);
        }
        /// <summary>
        /// mandatoryTest defaults to false when the caller leaves it out, and is passed unchanged
        /// to the manager.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task SendDocumentToValidate(long documentDefinitionId, bool mandatoryTest = false)
        {
            await _documentManager.SendDocumentToValidate(documentDefinitionId, mandatoryTest);
        }

        /// <summary>
        /// The new version is derived from the document number alone; the manager creates it and it
        /// comes back as a DTO.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task<DocumentDefinitionDto> NewDocumentVersion(NewDocumentVersionInputDto input)
        {
            DocumentDefinition documentDefinition = await _documentManager.NewDocumentVersion(input.DocNumber);
            return ObjectMapper.Map<DocumentDefinitionDto>(documentDefinition);
        }

        /// <summary>
        /// Receives an uploaded file as a Base64 form field and attaches it to the definition whose
        /// EncodedName equals id. DontWrapResult sends the returned string raw, without ABP's
        /// response envelope. The stored binary name is the form's filename value, a caret and a
        /// fresh 32-hex-digit suffix, for example "policy.docx^" followed by the suffix. The suffix
        /// is returned whether or not a definition matched.
        /// </summary>
        [DontWrapResult]
        [HttpPost]
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.PycModule_Administrator)]
        public async Task<string> SaveDocument([FromForm] IFormCollection content, [FromForm] string filename, [FromForm] string id)
        {
            // Soft-deleted definitions are included in the EncodedName lookup while this scope is
            // open; disposing it restores the filter.
            using (UnitOfWorkManager.Current.DisableFilter(AbpDataFilters.SoftDelete))
            {
                // The name is read from the form collection's filename field, and the random
                // suffix keeps repeated uploads of the same name apart.
                string newDocName = content["filename"];
                string adToFileName = GetRandomName();
                string finalName = newDocName + "^" + adToFileName;

                DocumentDefinition documentDef = await _documentDefinitionRepository.FirstOrDefaultAsync(o => o.EncodedName == id);

                // The payload is taken from the first form field, so field order matters. An empty
                // form throws on the index, and a value that is not Base64 throws FormatException.
                var bytes = Convert.FromBase64String(content.ToArray()[0].Value);

                // The binary is stored before the definition is known to exist; the returned id is
                // either linked to the definition or used to remove the binary again.
                var binaryObjectId = await _binaryObjectManager.SaveOrOverrideAsync(finalName, bytes);

                if (documentDef != null)
                {
                    // The session user is cast to long; the AbpAuthorize attributes require a
                    // logged-in user, so a user id is present here.
                    User us = await UserManager.GetUserByIdAsync((long) AbpSession.UserId);

                    // Records the binary, the suffix and the uploader's user name, full name and
                    // job title on the definition.
                    documentDef.SetNewDocumentBinary(binaryObjectId,adToFileName,us.UserName, us.FullName, us.JobTitle);

                    await _documentDefinitionRepository.UpdateAsync(documentDef);
                }
                else
                {
                    // With no matching definition, the just-stored binary is looked up again and
                    // removed, so it is not left behind without an owner.
                    BinaryObject obj = await _binaryObjectManager.GetOrNullAsync(binaryObjectId);
                    _binaryObjectManager.Delete(obj);

                }
                return adToFileName;
            }
        }
        #endregion

        #region Documentos ver
        /// <summary>
        /// Pages through document rows whose ProcessingStatus is true, optionally restricted to one
        /// type, with the same count-then-page pattern as FindDocumentDefinitions.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Reader,AppPermissions.PycModule_Reader)]
        public async Task<PagedResultDto<DocumentDto>> FindDocuments(GetDocumentsInputDto input)
        {
            var query = _documentRepository
                .GetAll()
                .Where(d => d.ProcessingStatus == true);

            if (input.DocumentType.HasValue)
            {
                var filteredByDocType = from dd in query where dd.DocumentTypeId == input.DocumentType.Value select dd;
                query = filteredByDocType;
            }

            var count = await query.CountAsync();

            var documents = await query
                .OrderBy(input.Sorting ?? "id asc")
                .PageBy(input)
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentDto>(u)).ToList();

            return new PagedResultDto<DocumentDto>(
                count,
                documentListDtos
            );
        }

        /// <summary>
        /// Same filter and sort as FindDocuments, unpaged, handed to the per-document exporter.
        /// </summary>
        [HttpPost]
        [AbpAuthorize(AppPermissions.TFTModule_Reader,AppPermissions.PycModule_Reader)]
        public async Task<FileDto> FindDocumentsToExcel(GetDocumentsInputDto input)
        {
            var query = _documentRepository
                .GetAll()
                .Where(d => d.ProcessingStatus == true);

            if (input.DocumentType.HasValue)
            {
                var filteredByDocType = from dd in query where dd.DocumentTypeId == input.DocumentType.Value select dd;
                query = filteredByDocType;
            }

            var documents = await query
                .OrderBy(input.Sorting ?? "id asc")
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentDto>(u)).ToList();

            return _documentListExcelExporter.ExportToFile(documentListDtos);
        }

        /// <summary>
        /// Combines a definition with the caller's own Document row for it. The row is matched on
        /// both the definition id and the session user, so each reader sees only their own state,
        /// and the type name is added to the definition DTO.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_Reader, AppPermissions.TFTModule_DocumentEditor, AppPermissions.TFTModule_DocumentPublisher, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator, AppPermissions.PycModule_Reader)]
        public async Task<DocumentDefinitionAndDocumentDto> ReadDocument(GetDocumentDefinitionDto input)
        {
            DocumentDefinition documentDefinition = await _documentDefinitionRepository.GetAsync(input.Id);
            // FirstOrDefaultAsync returns null when the caller has no document for this
            // definition, and that null is what gets mapped into the Document part.
            Document document = await _documentRepository.FirstOrDefaultAsync(d => d.DocumentDefinitionId == input.Id && d.UserId == AbpSession.UserId);

            DocumentType docType = await _documentTypeRepository.FirstOrDefaultAsync(dt => dt.Id == documentDefinition.DocumentTypeId);

            var def = ObjectMapper.Map<DocumentDefinitionDto>(documentDefinition);

            def.DocumentTypeName = docType.DocumentName;

            var documentDefAndDocDto = new DocumentDefinitionAndDocumentDto()
            {
                DocumentDefinition = def,
                Document = ObjectMapper.Map<DocumentDto>(document),
            };

            return documentDefAndDocDto;
            
        }

        /// <summary>
        /// Records a grading for the caller's test on one document. The caller's Document is set to
        /// ASSESS. For each input entry that matches one of the caller's kept UserTests, the score
        /// is stored and the listed answers are marked correct. Example: UserTestId 7 with
        /// CorrectAnswers 3 and 5, where only a row for 3 exists. Row 3 is flagged correct and a
        /// new flagged row is inserted for 5.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Reader, AppPermissions.PycModule_Reader)]
        public async Task SaveAssessment(List<AnswerSelectedInputDto> input, long documentId)
        {
            // The caller must already have a Document for this definition; the state change is
            // saved together with the answers at the end.
            Document document = await _documentRepository.FirstOrDefaultAsync(d => d.DocumentDefinitionId == documentId && d.UserId == AbpSession.UserId);
            document.DocumentState = DocumentState.ASSESS;

            // Loads all of the caller's UserTests with their Test eagerly included; everything
            // after this runs in memory.
            var query = from ut in _userTestRepository.GetAllIncluding(t => t.Test).Where(t => t.UserId == AbpSession.UserId).ToList() select ut;

            ICollection<long> querIds = query.Select(utq=> utq.Test.Id).ToList();

            // Groups the UserTests by Test and keeps the first one of each group after ordering by
            // Test.Version descending. The loop below can only match UserTests that survive this
            // step.
            query = from ut in query where querIds.Contains(ut.Test.Id) orderby ut.Test.Version descending group ut by ut.Test into x where x.FirstOrDefault().Test.Version == x.Max(utmax=> utmax.Test.Version) select x.FirstOrDefault();

            foreach (AnswerSelectedInputDto answerSel in input)
            {
                // Looks the input's UserTestId up among the kept records only; entries with no
                // match are skipped without touching their answers.
                UserTest userTest = query.FirstOrDefault(u => u.Id == answerSel.UserTestId);

                if(userTest != null)
                {
                    userTest.QuestionScore = answerSel.Score;

                    await _userTestRepository.UpdateAsync(userTest);
                }
                else
                {
                    continue;
                }

                // This method only ever sets CorrectAnswer to true; answers left out of the list
                // keep whatever flag they already had.
                foreach (long id in answerSel.CorrectAnswers)
                {
                    // The answer row is identified by the pair of UserTestId and
                    // DocumentTestAnswerId; at most one is expected, and the first is the one
                    // updated.
                    var answer = from ans in _userTestAnswerSelectedRepository.GetAll() where ans.UserTestId == answerSel.UserTestId && ans.DocumentTestAnswerId == id select ans;

                    if (answer.Any())
                    {
                        var currentAnswer = answer.FirstOrDefault();
                        currentAnswer.CorrectAnswer = true;
                        await _userTestAnswerSelectedRepository.UpdateAsync(currentAnswer);
                    }
                    else
                    {
                        var currentAnswer = new UserTestAnswerSelected()
                        {
                            UserTestId = answerSel.UserTestId,
                            DocumentTestAnswerId = id,
                            CorrectAnswer = true
                        };

                        await _userTestAnswerSelectedRepository.InsertAsync(currentAnswer);
                    }
                }
                
            }

            // The document's new state is written after all answers, and the flush below persists
            // both together.
            await _documentRepository.UpdateAsync(document);

            await CurrentUnitOfWork.SaveChangesAsync();

        }
        #endregion

        #region Doc Type
        #region Get
        /// <summary>
        /// No method-level attribute, so the class-level permissions alone decide access. Lists
        /// only the types not flagged IsGlobal, sorted by Sorting or by id, with the total counted
        /// before paging.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<DocumentTypeDto>> GetDocumentTypesToUsers(PagedAndSortedInputDto input)
        {
            var query = _documentTypeRepository
                .GetAll()
                .Where(dt=>dt.IsGlobal != true)
                .OrderBy(input.Sorting ?? "id asc");

            var count = await query.CountAsync();

            var documents = await query
                .PageBy(input)
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentTypeDto>(u)).ToList();

            return new PagedResultDto<DocumentTypeDto>(
                count,
                documentListDtos
            );
        }
        /// <summary>
        /// Same as GetDocumentTypesToUsers but includes global types, so it lists every type.
        /// </summary>
        [HttpPost]
        public async Task<PagedResultDto<DocumentTypeDto>> GetDocumentTypes(PagedAndSortedInputDto input)
        {
            var query = _documentTypeRepository
                .GetAll()
                .OrderBy(input.Sorting ?? "id asc");

            var count = await query.CountAsync();

            var documents = await query
                .PageBy(input)
                .ToListAsync();

            var documentListDtos = documents.Select(u => ObjectMapper.Map<DocumentTypeDto>(u)).ToList();

            return new PagedResultDto<DocumentTypeDto>(
                count,
                documentListDtos
            );
        }

        /// <summary>
        /// Returns a document type with the users who receive it. A user qualifies when the name of
        /// the level reached through their first organization unit matches a
        /// DocumentDistributionLevel of this type. When that list is empty and the type has an
        /// owner, the owner's level name is inserted as a distribution level and the list is
        /// rebuilt.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor, AppPermissions.TFTModule_DocumentPublisher, AppPermissions.TFTModule_DocumentValidator, AppPermissions.PycModule_Administrator)]
        public async Task<DocumentTypeDto> GetDocumentType(long Id)
        {
            DocumentType docType = await _documentTypeRepository.GetAsync(Id);

            // Per user, left joins run through membership, unit details and level, and take the
            // first level's Name, which is null when any link is missing. The result is joined to
            // the distribution levels of this type by that name.
            var queryDU =
                   from user in
                       (
                           from user in UserManager.Users
                           join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                           from uo in joinedUO.DefaultIfEmpty()
                           join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                           from ou in joinedOU.DefaultIfEmpty()
                           join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                           from l in joinedL.DefaultIfEmpty()
                           group l by user into usergroup
                           select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                    )
                   join dtd in _documentDistributionLevelRepository.GetAll() on user.Name equals dtd.Name
                   where dtd.DocumentTypeId == Id
                   select new { UserId = user.User.Id, Name = user.User.Name, Surname = user.User.Surname, FullName = user.User.FullName, EmailAddress = user.User.EmailAddress };

            // Here Name holds the Id of the user's first membership row, not a name. Users with no
            // membership pass only if they have an explicit UserDocumentType row for this type,
            // while users with a membership pass unconditionally.
            var userList = from user in
                               (
                                   from user in UserManager.Users
                                   join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                   from uo in joinedUO.DefaultIfEmpty()
                                   group uo by user into usergroup
                                   select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Id }
                               )
                              join us in queryDU on user.User.Id equals us.UserId
                              where (
                                  user.Name == null ? (from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == Id && duu.UserId == user.User.Id select duu).Any() : true
                              )
                              select new { Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null };

            // The fallback runs only when nobody qualifies and an owner is set; the owner is
            // resolved within the current tenant.
            if (!userList.Any() && docType.UserId.HasValue)
            {
                var targetUser = await UserManager.GetUserOrNullAsync(new UserIdentifier(AbpSession.TenantId, (long)docType.UserId));
                // Finds the owner's own first level name with the same left-join chain, matching
                // on UserName.
                var userto = from user in
                                    (
                                        from user in UserManager.Users
                                        join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                        from uo in joinedUO.DefaultIfEmpty()
                                        join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                        from ou in joinedOU.DefaultIfEmpty()
                                        join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                        from l in joinedL.DefaultIfEmpty()
                                        group l by user into usergroup
                                        select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                    )
                                 where
                                     user.User.UserName == targetUser.UserName
                                 select new { Name = user.Name != null ? user.Name : null };

                // Requires exactly one user row with the owner's UserName. The inserted level
                // takes the owner's level name, or an empty string when the owner has no level.
                if (userto.Count() == 1)
                {
                    await _documentDistributionLevelRepository.InsertAsync(new DocumentDistributionLevel() { DocumentTypeId = docType.Id, Name = userto.FirstOrDefault().Name != null ? userto.FirstOrDefault().Name : "" });
                }

                // Same query shape as before, reassigned so the returned list reflects the attempt
                // made just above.
                userList = from user in
                               (
                                   from user in UserManager.Users
                                   join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                   from uo in joinedUO.DefaultIfEmpty()
                                   group uo by user into usergroup
                                   select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Id }
                               )
                           join us in queryDU on user.User.Id equals us.UserId
                           where (
                               user.Name == null ? (from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == Id && duu.UserId == user.User.Id select duu).Any() : true
                           )
                           select new { Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null };
            }

            // ToArray runs the user query; each entry carries only names and email address.
            return new DocumentTypeDto() { Id = Id, DocumentName = docType.DocumentName, DocumentAlias = docType.DocumentAlias, DocumentDescription = docType.DocumentDescription, IsGlobal = docType.IsGlobal, Users = userList.ToArray() };
        }
        #endregion
        #region Post
        /// <summary>
        /// Creates a type when the definition Id is zero, otherwise updates it. It then seeds a
        /// distribution level from the owner when no recipients match, and syncs explicit user
        /// assignments from input.Users. Any exception has its stack trace written to the console
        /// and is rethrown unchanged.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.PycModule_Administrator)]
        public async Task CreateOrUpdateDocumentType(CreateOrUpdateDocumentTypeInput input)
        {
            try
            {
                if (input.DocumentTypeDefinition.Id == 0)
                {
                    // The new type's Id is written back into the input, so every query below
                    // filters on the created type; the owner argument is passed as null.
                    input.DocumentTypeDefinition.Id = (await _documentManager.CreateDocumentType(input.DocumentTypeDefinition.DocumentName, input.DocumentTypeDefinition.DocumentAlias, input.DocumentTypeDefinition.DocumentDescription, null, input.DocumentTypeDefinition.IsGlobal)).Id;


                    // Same recipient matching as in GetDocumentType, run against the newly created
                    // type id.
                    var queryDU =
                                   from user in
                                       (
                                           from user in UserManager.Users
                                           join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                           from uo in joinedUO.DefaultIfEmpty()
                                           join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                           from ou in joinedOU.DefaultIfEmpty()
                                           join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                           from l in joinedL.DefaultIfEmpty()
                                           group l by user into usergroup
                                           select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                    )
                                   join dtd in _documentDistributionLevelRepository.GetAll() on user.Name equals dtd.Name
                                   where dtd.DocumentTypeId == input.DocumentTypeDefinition.Id
                                   select new { UserId = user.User.Id, Name = user.User.Name, Surname = user.User.Surname, FullName = user.User.FullName, EmailAddress = user.User.EmailAddress };

                    var userList = from user in
                                       (
                                           from user in UserManager.Users
                                           join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                           from uo in joinedUO.DefaultIfEmpty()
                                           group uo by user into usergroup
                                           select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Id }
                                       )
                                      join us in queryDU on user.User.Id equals us.UserId
                                      where (
                                          user.Name == null ? (from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == input.DocumentTypeDefinition.Id && duu.UserId == user.User.Id select duu).Any() : true
                                      )
                                      select new { Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null };

                    // Unlike the update path, no HasValue check on the owner guards this branch;
                    // the fallback mirrors GetDocumentType's.
                    if (!userList.Any())
                    {
                        DocumentType docType = await _documentTypeRepository.GetAsync(input.DocumentTypeDefinition.Id);
                        var targetUser = await UserManager.GetUserOrNullAsync(new UserIdentifier(AbpSession.TenantId, (long)docType.UserId));
                        var userto = from user in
                                            (
                                                from user in UserManager.Users
                                                join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                                from uo in joinedUO.DefaultIfEmpty()
                                                join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                                from ou in joinedOU.DefaultIfEmpty()
                                                join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                                from l in joinedL.DefaultIfEmpty()
                                                group l by user into usergroup
                                                select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                            )
                                     where
                                         user.User.UserName == targetUser.UserName
                                     select new { Name = user.Name != null ? user.Name : null };

                        if (userto.Count() == 1)
                        {
                            await _documentDistributionLevelRepository.InsertAsync(new DocumentDistributionLevel() { DocumentTypeId = docType.Id, Name = userto.FirstOrDefault().Name != null ? userto.FirstOrDefault().Name : "" });
                        }
                    }

                    DocumentType documentType = await _documentTypeRepository.GetAsync(input.DocumentTypeDefinition.Id);

                    // The outer input.IsGlobal flag, not DocumentTypeDefinition.IsGlobal, decides
                    // whether explicit user assignments are written.
                    if (input.IsGlobal == false)
                    {
                        List<long> currentUsers = input.Users.Select(u => u).ToList();
                        
                        // Each listed user is loaded by id (GetUserByIdAsync throws for an unknown
                        // id), and a UserDocumentType row is added only when some type with the
                        // same owner UserId is found.
                        foreach (long user in currentUsers)
                        {
                            User u = await UserManager.GetUserByIdAsync(user);
                            var docType = await _documentTypeRepository.FirstOrDefaultAsync(dt => dt.UserId == documentType.UserId);
                            if (docType != null)
                            {
                                await _userDocumentTypeRepository.InsertAsync(new UserDocumentType { DocumentType = documentType, User = u });
                            }

                        }
                    }

                    // Flushes the new type, any seeded distribution level and the assignments
                    // before the method returns.
                    await CurrentUnitOfWork.SaveChangesAsync(); 
                }
                else
                {
                    // The tracked entity is modified in place, so the owner assigned here is what
                    // the later queries and the reload below see.
                    DocumentType documentType = await _documentTypeRepository.GetAsync(input.DocumentTypeDefinition.Id);

                    documentType.DocumentName = input.DocumentTypeDefinition.DocumentName;
                    documentType.UserId = input.DocumentTypeDefinition.UserId;
                    documentType.DocumentDescription = input.DocumentTypeDefinition.DocumentDescription;
                    documentType.DocumentAlias = input.DocumentTypeDefinition.DocumentAlias;
                    documentType.IsGlobal = input.DocumentTypeDefinition.IsGlobal;

                    var queryDU =
                                   from user in
                                       (
                                           from user in UserManager.Users
                                           join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                           from uo in joinedUO.DefaultIfEmpty()
                                           join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                           from ou in joinedOU.DefaultIfEmpty()
                                           join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                           from l in joinedL.DefaultIfEmpty()
                                           group l by user into usergroup
                                           select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                    )
                                   join dtd in _documentDistributionLevelRepository.GetAll() on user.Name equals dtd.Name
                                   where dtd.DocumentTypeId == input.DocumentTypeDefinition.Id
                                   select new { UserId = user.User.Id, Name = user.User.Name, Surname = user.User.Surname, FullName = user.User.FullName, EmailAddress = user.User.EmailAddress };

                    var userList = from user in
                                       (
                                           from user in UserManager.Users
                                           join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                           from uo in joinedUO.DefaultIfEmpty()
                                           group uo by user into usergroup
                                           select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Id }
                                       )
                                      join us in queryDU on user.User.Id equals us.UserId
                                      where (
                                          user.Name == null ? (from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == input.DocumentTypeDefinition.Id && duu.UserId == user.User.Id select duu).Any() : true
                                      )
                                      select new { Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null };

                    if (!userList.Any() && documentType.UserId.HasValue)
                    {
                        // Reloading within the same unit of work returns the tracked instance, so
                        // its UserId is the owner just assigned from the input.
                        DocumentType docType = await _documentTypeRepository.GetAsync(input.DocumentTypeDefinition.Id);
                        var targetUser = await UserManager.GetUserOrNullAsync(new UserIdentifier(AbpSession.TenantId, (long)docType.UserId));
                        var userto = from user in
                                            (
                                                from user in UserManager.Users
                                                join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                                from uo in joinedUO.DefaultIfEmpty()
                                                join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                                from ou in joinedOU.DefaultIfEmpty()
                                                join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                                from l in joinedL.DefaultIfEmpty()
                                                group l by user into usergroup
                                                select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                            )
                                     where
                                         user.User.UserName == targetUser.UserName
                                     select new { Name = user.Name != null ? user.Name : null };

                        if (userto.Count() == 1)
                        {
                            await _documentDistributionLevelRepository.InsertAsync(new DocumentDistributionLevel() { DocumentTypeId = docType.Id, Name = userto.FirstOrDefault().Name != null ? userto.FirstOrDefault().Name : "" });
                        }
                    }

                    // Syncs assignments to match input.Users: missing ones are inserted and ones
                    // no longer listed are deleted. Example: stored users 1, 2 and 3 with input 2
                    // and 4 gives an insert for 4 and deletions for 1 and 3.
                    if (input.IsGlobal == false)
                    {
                        List<long> currentUsers = input.Users.Select(u => u).ToList();

                        // The previous assignment list is read before any insert, so users added
                        // in this call are not considered for removal.
                        List<long> prevUsers = (await _userDocumentTypeRepository.GetAllListAsync(dt => dt.DocumentType.Id == input.DocumentTypeDefinition.Id)).Select(u => u.UserId).ToList();

                        foreach(long user in currentUsers)
                        {
                            User u = await UserManager.GetUserByIdAsync(user);

                            // The existence check compares navigations, so an assignment that is
                            // already stored is not duplicated.
                            if (!await _userDocumentTypeRepository.GetAll().AnyAsync(udt => udt.DocumentType == documentType && udt.User == u))
                            {
                                await _userDocumentTypeRepository.InsertAsync(new UserDocumentType { DocumentType = documentType, User = u });
                            }
                        }

                        foreach (long user in prevUsers)
                        {
                            if (!currentUsers.Contains(user))
                            {
                                User u = await UserManager.GetUserByIdAsync(user);

                                UserDocumentType old = await _userDocumentTypeRepository.FirstOrDefaultAsync(udt => udt.DocumentType == documentType && udt.User == u);

                                if (old != null)
                                {
                                    // A deletion goes ahead only when some type with the same
                                    // owner UserId is found, the same condition used for inserts.
                                    var docType = await _documentTypeRepository.FirstOrDefaultAsync(dt => dt.UserId == documentType.UserId);
                                    if (docType != null)
                                    {
                                        await _userDocumentTypeRepository.DeleteAsync(old.Id);
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // For a global type, every stored assignment except the owner's own is
                        // removed. Example: owner 5 with stored users 5 and 8 keeps 5 and deletes
                        // 8.
                        List<long> prevUsers = (await _userDocumentTypeRepository.GetAllListAsync(dt => dt.DocumentType.Id == input.DocumentTypeDefinition.Id)).Select(u => u.UserId).ToList();

                        foreach (long user in prevUsers)
                        {
                            User u = await UserManager.GetUserByIdAsync(user);

                            UserDocumentType old = await _userDocumentTypeRepository.FirstOrDefaultAsync(udt => udt.DocumentType == documentType && udt.User == u && udt.User.Id != documentType.UserId);

                            if (old != null)
                            {
                                var docType = await _documentTypeRepository.FirstOrDefaultAsync(dt => dt.UserId == documentType.UserId);
                                if (docType != null)
                                {
                                    await _userDocumentTypeRepository.DeleteAsync(old.Id);
                                }
                            }
                        }
                    }

                    // Persists the edited fields; the unit of work commits the deletions and
                    // inserts together with it.
                    await _documentTypeRepository.UpdateAsync(documentType);

                }
            } catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                throw;
            }
            
        }

        #endregion
        #region Services
        /// <summary>
        /// Pages through users selectable for a document type. Despite its name,
        /// input.OrganizationUnit is compared with DocumentTypeId, so it carries a type id. Users
        /// must match a distribution level of the type, have an explicit UserDocumentType row for
        /// it, and pass the optional organization-unit filter. If none do and the type has an
        /// owner, the owner's level is seeded as in GetDocumentType.
        /// </summary>
        public async Task<PagedResultDto<UserDocumentTypeDto>> DocumentTypeUsersToSelect(UsersInputDto input)
        {
            string rootOu;

            // Null, empty, "Todas" and "Undefined" all clear the organization-unit filter; any
            // other value must equal a unit's DisplayName in the current tenant.
            if (input.OrganizationGroup == null || input.OrganizationGroup == "Todas" || input.OrganizationGroup == "Undefined" || input.OrganizationGroup == "")
            {
                rootOu = "";
            }
            else
            {
                rootOu = input.OrganizationGroup;
            }

            // Same level-name matching as GetDocumentType, also carrying the level name as OUName
            // for the result.
            var query =
                from user in
                    (
                        from user in UserManager.Users
                        join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                        from uo in joinedUO.DefaultIfEmpty()
                        join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                        from ou in joinedOU.DefaultIfEmpty()
                        join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                        from l in joinedL.DefaultIfEmpty()
                        group l by user into usergroup
                        select new { User=usergroup.Key, Name=usergroup.FirstOrDefault().Name}
                 )
                join dtd in _documentDistributionLevelRepository.GetAll() on user.Name equals dtd.Name
                where dtd.DocumentTypeId == input.OrganizationUnit
                select new { UserId = user.User.Id, Name = user.User.Name, Surname = user.User.Surname, FullName = user.User.FullName, EmailAddress = user.User.EmailAddress, OUName = user.Name };

            // Name here holds the user's first membership OrganizationUnitId. When it is null, the
            // filter tests the user's own OrganizationUnitId against the named unit; otherwise it
            // tests the membership's unit. OrganizationUnitId in the DTO is null for users without
            // a membership.
            var userList = from user in
                               (
                                   from user in UserManager.Users
                                   join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                   from uo in joinedUO.DefaultIfEmpty()
                                   group uo by user into usergroup
                                   select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().OrganizationUnitId }
                               )
                           join us in query on user.User.Id equals us.UserId
                           where (
                               user.Name == null ? ((rootOu == "") ? true : (from ou in _organizationUnitRepository.GetAll() where ou.TenantId == (int)AbpSession.TenantId && ou.DisplayName == rootOu && ou.Id == user.User.OrganizationUnitId select ou).Any()) : ((rootOu == "") ? true : (from ou in _organizationUnitRepository.GetAll() where ou.TenantId == (int)AbpSession.TenantId && ou.DisplayName == rootOu && ou.Id == user.Name select ou).Any())
                           )
                           && ((from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == input.OrganizationUnit && duu.UserId == user.User.Id select duu).Any())
                           select new UserDocumentTypeDto { Id = us.UserId, Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null, OrganizationUnitId = user.Name != null ? (long?)user.User.OrganizationUnitId : null, OrganizationUnitName = us.OUName};

            // The type is fetched only when the list is empty, and the pattern match continues
            // only for a non-null type with an owner, binding it as docType.
            if (!userList.Any() && await _documentTypeRepository.GetAsync((long)input.OrganizationUnit) is { UserId: not null } docType)
            {
                var targetUser = await UserManager.GetUserOrNullAsync(new UserIdentifier(AbpSession.TenantId,(long) docType.UserId));
                // Resolves the owner's first level name by UserName, as in the other fallbacks.
                var userto = from user in
                                    (
                                        from user in UserManager.Users
                                        join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                        from uo in joinedUO.DefaultIfEmpty()
                                        join ou in _organizationUnitDetailsRepository.GetAll() on uo.OrganizationUnitId equals ou.OrganizationUnitId into joinedOU
                                        from ou in joinedOU.DefaultIfEmpty()
                                        join l in _organizationUnitLevelRepository.GetAll() on ou.LevelId equals (long?)l.Id into joinedL
                                        from l in joinedL.DefaultIfEmpty()
                                        group l by user into usergroup
                                        select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().Name }
                                    )
                                where
                                    user.User.UserName == targetUser.UserName
                                select new { Name = user.Name != null?user.Name:null};

                if (userto.Count() == 1)
                {
                    await _documentDistributionLevelRepository.InsertAsync(new DocumentDistributionLevel() { DocumentTypeId = docType.Id, Name = userto.FirstOrDefault().Name != null ? userto.FirstOrDefault().Name : ""});
                }

                // Rebuilds the list with the same filters after the fallback attempt.
                userList = from user in
                               (
                                   from user in UserManager.Users
                                   join uo in _userOrganizationRepository.GetAll() on user.Id equals uo.UserId into joinedUO
                                   from uo in joinedUO.DefaultIfEmpty()
                                   group uo by user into usergroup
                                   select new { User = usergroup.Key, Name = usergroup.FirstOrDefault().OrganizationUnitId }
                               )
                           join us in query on user.User.Id equals us.UserId
                           where (
                               user.Name == null ? ((rootOu == "") ? true : (from ou in _organizationUnitRepository.GetAll() where ou.TenantId == (int)AbpSession.TenantId && ou.DisplayName == rootOu && ou.Id == user.User.OrganizationUnitId select ou).Any()) : ((rootOu == "") ? true : (from ou in _organizationUnitRepository.GetAll() where ou.TenantId == (int)AbpSession.TenantId && ou.DisplayName == rootOu && ou.Id == user.Name select ou).Any())
                           )
                           && ((from duu in _userDocumentTypeRepository.GetAll() where duu.DocumentTypeId == input.OrganizationUnit && duu.UserId == user.User.Id select duu).Any())
                           select new UserDocumentTypeDto { Id = us.UserId, Name = us.Name != null ? us.Name : null, Surname = us.Surname != null ? us.Surname : null, FullName = us.FullName != null ? us.FullName : null, EmailAddress = us.EmailAddress != null ? us.EmailAddress : null, OrganizationUnitId = user.Name != null ? (long?)user.User.OrganizationUnitId : null, OrganizationUnitName = us.OUName };

            }
            // Counts the full filtered list, then orders by Name and pages. Example: 25 users with
            // SkipCount 10 and MaxResultCount 10 returns 25 and the 11th to 20th by name.
            return new PagedResultDto<UserDocumentTypeDto>(userList.Count(), userList.OrderBy(a => a.Name).PageBy(input).ToList());
        }

        #endregion
        #endregion
        #region Distribute

        /// <summary>
        /// Sends the type's documents to the listed users, then records the distribution. The order
        /// matters: if sending throws, the stack trace is printed and the exception rethrown, so
        /// AllocateDistribution never runs for a failed send.
        /// </summary>
        [AbpAuthorize(AppPermissions.TFTModule_Administrator, AppPermissions.TFTModule_DocumentEditor)]
        public async Task CreateOrUpdateDistribution(DistributionInputDto input)
        {
            var documentType = await _documentTypeRepository.GetAsync(input.DocumentTypeId);

            try
            {
                await _documentManager.SendDocumentsToUsers(input.Users, documentType);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.StackTrace);
                throw;
            }

            await _documentManager.AllocateDistribution(documentType.Id, input.Select);
        }

        /// <summary>
        /// Returns the distribution-level entities themselves, matched through their Document
        /// navigation to the given id, rather than DTOs.
        /// </summary>
        public async Task<ListResultDto<DocumentDistributionLevel>> GetDistributionLevels(long documentId)
        {
            var distributionLevels = await _documentDistributionLevelRepository.GetAllListAsync(dd => dd.Document.Id == documentId);
            var result = new ListResultDto<DocumentDistributionLevel>(distributionLevels.Select(ou => ObjectMapper.Map<DocumentDistributionLevel>(ou)).ToList());

            return result;
        }

        /// <summary>
        /// Returns only the Name of each organization-unit distribution row for the document.
        /// </summary>
        public async Task<ListResultDto<string>> GetDistributionOu(long documentId)
        {
            var distributionOus = await _documentDistributionOuRepository.GetAllListAsync(dd => dd.Document.Id == documentId);
            var result = new ListResultDto<string>(distributionOus.Select(ou => ObjectMapper.Map<string>(ou.Name)).ToList());

            return result;
        }

        #endregion
        #region Organizational
        /// <summary>
        /// Returns every organization unit visible to the current tenant through ABP's tenant
        /// filter, unpaged.
        /// </summary>
        public async Task<ListResultDto<OrganizationUnitDto>> GetOrganizationUnits()
        {
            var organizationUnits = await _organizationUnitRepository.GetAllListAsync();
            var result = new ListResultDto<OrganizationUnitDto>(organizationUnits.Select(ou => ObjectMapper.Map<OrganizationUnitDto>(ou)).ToList());
            return result;
        }

        /// <summary>
        /// Pages through levels. A non-blank Filter matches a substring of Valor, ValorDesCta or
        /// ValorDescLg, and a blank Filter applies no condition. The count is taken before paging.
        /// </summary>
        public async Task<PagedResultDto<LevelDto>> FindLevels(PagedAndFilteredInputDto input)
        {
            var query = _organizationUnitLevelRepository
                .GetAll()
                .WhereIf(
                    !input.Filter.IsNullOrWhiteSpace(),
                    u =>
                        u.Valor.Contains(input.Filter) ||
                        u.ValorDesCta.Contains(input.Filter) ||
                        u.ValorDescLg.Contains(input.Filter)
                );

            var count = await query.CountAsync();

            var levels = await query
                .PageBy(input)
                .ToListAsync();

            var levelListDtos = levels.Select(u => ObjectMapper.Map<LevelDto>(u)).ToList();

            return new PagedResultDto<LevelDto>(
                count,
                levelListDtos
            );
        }
        #endregion

        /// <summary>
        /// The "N" format gives 32 lowercase hex digits without hyphens, which SaveDocument uses as
        /// the suffix of the stored file name.
        /// </summary>
        private static string GetRandomName()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
