/*
 * Drives document definitions through a state machine: a version starts as DRAFT, goes
 * TO_VALIDATE, then becomes VALIDATED or REJECTED, goes TO_PUBLISH and ends PUBLISHED. Every
 * transition goes through GetInStateAsync, which loads the definition and refuses any state not in
 * the allowed list. All versions of one document share a DocumentId equal to the Id of version 1,
 * and a new version can only follow a published latest version. Creating or editing a definition
 * stores the body through the binary object manager and marks the session user as an editor of the
 * document type. Published latest versions are then copied to each user as Document rows, with a
 * UserTest where the test is mandatory, and a type's distribution levels and organization units
 * are replaced as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Organizations;
using Abp.Runtime.Session;
using Abp.Timing;
using Abp.UI;
using Peltafen.Compliance.Documents.Dto;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Storage;
using static Peltafen.Compliance.Documents.DocumentConsts;
using static Peltafen.Compliance.Shared.DocumentConsts;

namespace Peltafen.Compliance.Documents
{
    /// <summary>
    /// Versions of documents and their way from draft through validation to publication, document
    /// types, and the copies sent to readers.
    /// </summary>
    public class DocumentManager : ComplianceDomainServiceBase, IDocumentManager
    {
        private readonly IRepository<DocumentDefinition, long> _documentDefinitionRepository;
        private readonly IRepository<DocumentType, long> _documentTypeRepository;
        /// <summary>
        /// Links users to document types through creator and editor flags; written by
        /// CreateDocumentType and MarkEditorAsync.
        /// </summary>
        private readonly IRepository<UserDocumentType, long> _userDocumentTypeRepository;
        private readonly IRepository<Document, long> _documentRepository;
        /// <summary>
        /// Per-user test assignments, where TestId holds the definition Id.
        /// </summary>
        private readonly IRepository<UserTest, long> _userTestRepository;
        /// <summary>
        /// Question definitions, counted by DocumentDefinitionId before a document with a mandatory
        /// test may go to validation.
        /// </summary>
        private readonly IRepository<DocumentTestQuestionDefinition, long> _testRepository;
        private readonly IRepository<DocumentDistributionLevel, long> _distributionLevelRepository;
        private readonly IRepository<DocumentDistributionOu, long> _distributionOuRepository;
        private readonly IRepository<Level, long> _levelRepository;
        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;
        /// <summary>
        /// Stores uploaded bodies; definitions refer to them through OriginalDocumentDefinitionId.
        /// </summary>
        private readonly IBinaryObjectManager _binaryObjectManager;

        public DocumentManager(
            IRepository<DocumentDefinition, long> documentDefinitionRepository,
            IRepository<DocumentType, long> documentTypeRepository,
            IRepository<UserDocumentType, long> userDocumentTypeRepository,
            IRepository<Document, long> documentRepository,
            IRepository<UserTest, long> userTestRepository,
            IRepository<DocumentTestQuestionDefinition, long> testRepository,
            IRepository<DocumentDistributionLevel, long> distributionLevelRepository,
            IRepository<DocumentDistributionOu, long> distributionOuRepository,
            IRepository<Level, long> levelRepository,
            IRepository<OrganizationUnit, long> organizationUnitRepository,
            IBinaryObjectManager binaryObjectManager)
        {
            _documentDefinitionRepository = documentDefinitionRepository;
            _documentTypeRepository = documentTypeRepository;
            _userDocumentTypeRepository = userDocumentTypeRepository;
            _documentRepository = documentRepository;
            _userTestRepository = userTestRepository;
            _testRepository = testRepository;
            _distributionLevelRepository = distributionLevelRepository;
            _distributionOuRepository = distributionOuRepository;
            _levelRepository = levelRepository;
            _organizationUnitRepository = organizationUnitRepository;
            _binaryObjectManager = binaryObjectManager;
            AbpSession = NullAbpSession.Instance;
        }

        /// <summary>
        /// Starts as the null session, whose UserId and TenantId are null; until a real session is
        /// assigned, no editor links are written and new types without an explicit user get no
        /// owner.
        /// </summary>
        public IAbpSession AbpSession { get; set; }

        /// <summary>
        /// Builds version 1 as an active DRAFT with a fresh hyphen-free Guid as EncodedName, fills
        /// it through SetDefinitionAsync, then inserts it.
        /// </summary>
        public async Task<DocumentDefinition> CreateDocumentDefinition(long documentTypeId, string title, byte[] document, bool mandatoryRead, bool mandatoryTest, DateTime? publicationDate, DateTime? validityDate, bool continuousValidation, bool allowShare, bool requireComment, bool requireSignature, bool notifyPublication, bool notifyRevalidation, DocumentConsts.DocumentType type)
        {
            var definition = new DocumentDefinition
            {
                Version = 1,
                DateOfCreation = Clock.Now,
                IsActive = true,
                EncodedName = Guid.NewGuid().ToString("N"),
                State = DocumentDefinitionState.DRAFT
            };
            await SetDefinitionAsync(definition, documentTypeId, title, document, mandatoryRead, mandatoryTest, publicationDate, validityDate, continuousValidation, allowShare, requireComment, requireSignature, notifyPublication, notifyRevalidation, type);

            // DocumentId can only be set once the Id exists, so it is assigned after the insert,
            // with no update call, so storing it rests on the entity being tracked by the current
            // unit of work. Example: if the insert returns 42, DocumentId becomes 42 and every
            // later version of this document carries 42.
            definition.Id = await _documentDefinitionRepository.InsertAndGetIdAsync(definition);
            definition.DocumentId = definition.Id;

            return definition;
        }

        /// <summary>
        /// Editing is allowed only while the definition is DRAFT or REJECTED; the state itself is
        /// not changed, so a rejected definition stays REJECTED until it is sent to validation
        /// again.
        /// </summary>
        public async Task<DocumentDefinition> ModifyDocumentDefition(long documentDefinitionId, string fileName, long documentTypeId, string title, byte[] document, bool mandatoryRead, bool mandatoryTest, DateTime? publicationDate, DateTime? validityDate, bool continuousValidation, bool allowShare, bool requireComment, bool requireSignature, bool notifyPublication, bool notifyRevalidation, DocumentConsts.DocumentType type)
        {
            var definition = await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.DRAFT, DocumentDefinitionState.DRAFT, DocumentDefinitionState.REJECTED);

            // A null or empty file name keeps the stored one, so callers can leave it out when
            // only other fields change.
            if (!string.IsNullOrEmpty(fileName))
            {
                definition.FileName = fileName;
            }

            await SetDefinitionAsync(definition, documentTypeId, title, document, mandatoryRead, mandatoryTest, publicationDate, validityDate, continuousValidation, allowShare, requireComment, requireSignature, notifyPublication, notifyRevalidation, type);

            return definition;
        }

        /// <summary>
        /// Opens the next version of a document as a draft, from its latest version once that is published.
        /// </summary>
        public async Task<DocumentDefinition> NewDocumentVersion(long documentDefinitionId)
        {
            // The given Id may be any version; the latest is the one with the highest Version
            // among definitions sharing its DocumentId. The list always holds at least the loaded
            // definition, so First never runs on an empty sequence.
            var definition = await _documentDefinitionRepository.GetAsync(documentDefinitionId);
            var latest = (await _documentDefinitionRepository.GetAllListAsync(d => d.DocumentId == definition.DocumentId)).OrderByDescending(d => d.Version).First();

            // Only a published latest version can be followed, and the error reports a move from
            // its state to DRAFT. Example: version 1 PUBLISHED and version 2 DRAFT give latest 2,
            // so a third version is refused.
            if (latest.State != DocumentDefinitionState.PUBLISHED)
            {
                throw new UserFriendlyException(L("DocumentStateTransitionNotAllowed", latest.State, DocumentDefinitionState.DRAFT));
            }

            // Settings, dates, type and the stored file reference are carried over from the latest
            // version, so the draft keeps the same body until an edit uploads a new one; the state
            // restarts at DRAFT, and IsVisualizable is not set.
            var version = new DocumentDefinition
            {
                DocumentId = latest.DocumentId,
                Version = latest.Version + 1,
                DateOfCreation = Clock.Now,
                IsActive = true,
                EncodedName = Guid.NewGuid().ToString("N"),
                State = DocumentDefinitionState.DRAFT,
                PycChapterId = latest.PycChapterId,
                DocumentTypeId = latest.DocumentTypeId,
                Name = latest.Name,
                Type = latest.Type,
                StartingDate = latest.StartingDate,
                EndingDate = latest.EndingDate,
                MandatoryRead = latest.MandatoryRead,
                MandatoryTest = latest.MandatoryTest,
                ContinuousValidation = latest.ContinuousValidation,
                AllowShare = latest.AllowShare,
                RequireComment = latest.RequireComment,
                RequireSignature = latest.RequireSignature,
                NotifyPublication = latest.NotifyPublication,
                NotifyRevalidation = latest.NotifyRevalidation,
                OriginalDocumentDefinitionId = latest.OriginalDocumentDefinitionId,
                FileName = latest.FileName
            };
            version.Id = await _documentDefinitionRepository.InsertAndGetIdAsync(version);
            // The user who opens the version becomes an editor of its type, as an edit through
            // SetDefinitionAsync would make them.
            await MarkEditorAsync(version.DocumentTypeId);

            return version;
        }

        /// <summary>
        /// Takes the shared DocumentId, not a version Id, and deletes every version that carries
        /// it; for version 1 the two Ids are the same.
        /// </summary>
        public Task DeleteDocument(long documentId)
        {
            return _documentDefinitionRepository.DeleteAsync(d => d.DocumentId == documentId);
        }

        /// <summary>
        /// A document whose test is mandatory goes to validation only with its questions.
        /// </summary>
        public async Task SendDocumentToValidate(long documentDefinitionId, bool mandatoryTest)
        {
            // Allowed from DRAFT and REJECTED; TO_VALIDATE is passed only for the error message.
            var definition = await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.TO_VALIDATE, DocumentDefinitionState.DRAFT, DocumentDefinitionState.REJECTED);

            // The check follows the caller's flag, not the definition's MandatoryTest field, and
            // counts only question rows linked to this version's Id, so questions attached to
            // another version do not count.
            if (mandatoryTest && await _testRepository.CountAsync(q => q.DocumentDefinitionId == documentDefinitionId) == 0)
            {
                throw new UserFriendlyException(L("DocumentTestRequired"));
            }

            // The state is changed only on the loaded entity; saving it rests on unit-of-work
            // change tracking, as in the transitions below.
            definition.State = DocumentDefinitionState.TO_VALIDATE;
        }

        /// <summary>
        /// Only TO_VALIDATE can be validated, so validating twice fails because VALIDATED is not in
        /// the allowed list.
        /// </summary>
        public async Task ValidateDocument(long documentDefinitionId)
        {
            (await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.VALIDATED, DocumentDefinitionState.TO_VALIDATE)).State = DocumentDefinitionState.VALIDATED;
        }

        /// <summary>
        /// Rejection also needs TO_VALIDATE; a rejected definition can then be edited and sent to
        /// validation again.
        /// </summary>
        public async Task RejectDocument(long documentDefinitionId)
        {
            (await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.REJECTED, DocumentDefinitionState.TO_VALIDATE)).State = DocumentDefinitionState.REJECTED;
        }

        /// <summary>
        /// Only a VALIDATED definition can be queued for publication.
        /// </summary>
        public async Task SendDocumentToPublish(long documentDefinitionId)
        {
            (await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.TO_PUBLISH, DocumentDefinitionState.VALIDATED)).State = DocumentDefinitionState.TO_PUBLISH;
        }

        /// <summary>
        /// Publishing needs TO_PUBLISH and makes the version visible; after this,
        /// NewDocumentVersion may follow it and SendDocumentsToUsers picks it up.
        /// </summary>
        public async Task PublishDocument(long documentDefinitionId)
        {
            var definition = await GetInStateAsync(documentDefinitionId, DocumentDefinitionState.PUBLISHED, DocumentDefinitionState.TO_PUBLISH);
            definition.State = DocumentDefinitionState.PUBLISHED;
            definition.IsVisualizable = true;
        }

        /// <summary>
        /// Without a user the type is the current user's, who is marked as its creator.
        /// </summary>
        public async Task<DocumentType> CreateDocumentType(string documentName, string documentAlias, string documentDescription, long? userId, bool? isGlobal)
        {
            var documentType = new DocumentType
            {
                DocumentName = documentName,
                DocumentAlias = documentAlias,
                DocumentDescription = documentDescription,
                IsGlobal = isGlobal,
                UserId = userId ?? AbpSession.UserId
            };
            // The Id from the insert is needed before the link row below can point at the type.
            documentType.Id = await _documentTypeRepository.InsertAndGetIdAsync(documentType);

            // If neither the argument nor the session gives a user, the type is stored without an
            // owner and no link row is written.
            if (documentType.UserId.HasValue)
            {
                await _userDocumentTypeRepository.InsertAsync(new UserDocumentType { DocumentTypeId = documentType.Id, UserId = documentType.UserId.Value, IsCreator = true });
            }

            return documentType;
        }

        /// <summary>
        /// Gives each user a copy of the latest published version of each document of the type (a
        /// copy already sent is refreshed), and a test to take where the document's test is mandatory.
        /// </summary>
        public async Task SendDocumentsToUsers(List<long> users, DocumentType documentType)
        {
            // Only PUBLISHED versions of the type count, and for each DocumentId the highest
            // Version wins. Example: document 42 with versions 1 and 2 PUBLISHED and version 3
            // DRAFT sends only version 2.
            var definitions = (await _documentDefinitionRepository.GetAllListAsync(d => d.DocumentTypeId == documentType.Id && d.State == DocumentDefinitionState.PUBLISHED))
                .GroupBy(d => d.DocumentId)
                .Select(g => g.OrderByDescending(d => d.Version).First())
                .ToList();

            foreach (var definition in definitions)
            {
                // The body is read once per definition and shared by all users; a missing binary
                // object leaves FileContent null rather than failing.
                var file = await _binaryObjectManager.GetOrNullAsync(definition.OriginalDocumentDefinitionId);

                foreach (var userId in users)
                {
                    // Copies are keyed by user and definition Id, so a user's copy of an older
                    // version is not touched here; a new version gets its own row beside it.
                    var document = await _documentRepository.FirstOrDefaultAsync(d => d.UserId == userId && d.DocumentDefinitionId == definition.Id);
                    if (document == null)
                    {
                        // DocumentState and Created are set only on a new copy, so a refresh keeps
                        // the reader's current state.
                        document = new Document
                        {
                            UserId = userId,
                            DocumentDefinitionId = definition.Id,
                            DocumentTypeId = documentType.Id,
                            DocumentState = DocumentState.SENT,
                            Created = Clock.Now
                        };
                        await _documentRepository.InsertAsync(document);
                    }

                    // These fields are rewritten on every send, also for a copy just inserted,
                    // which relies on that entity still being tracked.
                    document.Description = definition.Name;
                    document.ProcessingStatus = true;
                    document.IsActive = true;
                    document.IsAvailable = true;
                    document.Edited = Clock.Now;
                    // Without a stored file name, the definition's Name is used.
                    document.FileName = definition.FileName ?? definition.Name;
                    document.FileContent = file?.Bytes;

                    // A test is added only if the user has none for this version, so sending again
                    // does not duplicate it.
                    if (definition.MandatoryTest && await _userTestRepository.CountAsync(t => t.UserId == userId && t.TestId == definition.Id) == 0)
                    {
                        await _userTestRepository.InsertAsync(new UserTest { UserId = userId, TestId = definition.Id });
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the levels and organization units the type is distributed to.
        /// </summary>
        public async Task AllocateDistribution(long documentTypeId, DistributionSelectDto select)
        {
            // Both lists are cleared first, so the call replaces the distribution; a null
            // selection or empty lists leave the type with none.
            await _distributionLevelRepository.DeleteAsync(d => d.DocumentTypeId == documentTypeId);
            await _distributionOuRepository.DeleteAsync(d => d.DocumentTypeId == documentTypeId);

            foreach (var name in select?.Levels ?? new List<string>())
            {
                // Names are matched exactly and the first match is taken; an unknown name is still
                // stored, with LevelId 0.
                var level = await _levelRepository.FirstOrDefaultAsync(l => l.Name == name);
                await _distributionLevelRepository.InsertAsync(new DocumentDistributionLevel { DocumentTypeId = documentTypeId, Name = name, LevelId = level?.Id ?? 0 });
            }

            foreach (var name in select?.OrganizationUnits ?? new List<string>())
            {
                // Organization units are matched by DisplayName; an unmatched name is kept with
                // OuId 0.
                var organizationUnit = await _organizationUnitRepository.FirstOrDefaultAsync(o => o.DisplayName == name);
                await _distributionOuRepository.InsertAsync(new DocumentDistributionOu { DocumentTypeId = documentTypeId, Name = name, OuId = organizationUnit?.Id ?? 0 });
            }
        }

        /// <summary>
        /// Loads a definition, where GetAsync throws if the Id does not exist, and returns it only
        /// if its state is among from; to appears only in the error text, so the caller sets the
        /// new state itself.
        /// </summary>
        private async Task<DocumentDefinition> GetInStateAsync(long documentDefinitionId, DocumentDefinitionState to, params DocumentDefinitionState[] from)
        {
            var definition = await _documentDefinitionRepository.GetAsync(documentDefinitionId);

            if (!from.Contains(definition.State))
            {
                throw new UserFriendlyException(L("DocumentStateTransitionNotAllowed", definition.State, to));
            }

            return definition;
        }

        /// <summary>
        /// A one-byte body is the callers' mark for "no body": the definition keeps the file it has.
        /// </summary>
        private async Task SetDefinitionAsync(DocumentDefinition definition, long documentTypeId, string title, byte[] document, bool mandatoryRead, bool mandatoryTest, DateTime? publicationDate, DateTime? validityDate, bool continuousValidation, bool allowShare, bool requireComment, bool requireSignature, bool notifyPublication, bool notifyRevalidation, DocumentConsts.DocumentType type)
        {
            definition.DocumentTypeId = documentTypeId;
            definition.Name = title;
            definition.Type = type;
            definition.MandatoryRead = mandatoryRead;
            definition.MandatoryTest = mandatoryTest;
            definition.StartingDate = publicationDate;
            definition.EndingDate = validityDate;
            definition.ContinuousValidation = continuousValidation;
            definition.AllowShare = allowShare;
            definition.RequireComment = requireComment;
            definition.RequireSignature = requireSignature;
            definition.NotifyPublication = notifyPublication;
            definition.NotifyRevalidation = notifyRevalidation;

            // A null body also keeps the current file; any other body is saved as a new binary
            // object for the session tenant, named by the title, and the definition points at it.
            // Example: new byte[] { 0 } keeps the file, while new byte[] { 0, 0 } replaces it.
            if (document != null && !(document.Length == 1 && document[0] == 0x00))
            {
                var binaryObject = new BinaryObject(AbpSession.TenantId, document, title);
                await _binaryObjectManager.SaveAsync(binaryObject);
                definition.OriginalDocumentDefinitionId = binaryObject.Id;
            }

            // Runs on every create and edit, so whoever last changed a definition becomes an
            // editor of the type it now belongs to.
            await MarkEditorAsync(documentTypeId);
        }

        /// <summary>
        /// The current user, who edits documents of the type, is marked as one of its editors.
        /// </summary>
        private async Task MarkEditorAsync(long documentTypeId)
        {
            // Without a session user there is no one to mark, so nothing is written.
            if (!AbpSession.UserId.HasValue)
            {
                return;
            }

            var userId = AbpSession.UserId.Value;
            // At most one link per user and type is kept: an existing link is updated instead of a
            // second one being inserted.
            var userDocumentType = await _userDocumentTypeRepository.FirstOrDefaultAsync(u => u.DocumentTypeId == documentTypeId && u.UserId == userId);
            if (userDocumentType == null)
            {
                await _userDocumentTypeRepository.InsertAsync(new UserDocumentType { DocumentTypeId = documentTypeId, UserId = userId, IsEditor = true });
            }
            else
            {
                // Only IsEditor is set, so a creator who edits keeps IsCreator as well.
                userDocumentType.IsEditor = true;
            }
        }
    }
}
