/*
 * Drives the document service through the whole life cycle against the test database. It covers
 * document types and their users, definitions created as drafts and moved through validation and
 * publication, new versions, uploaded bodies, test questions, distribution to users by level and
 * unit, reading and assessment, and the notifying job. Most tests start from CreateDocumentAsync,
 * which makes a draft of the single seeded type. PublishAsync runs the publishing steps in their
 * required order. DistributeAsync publishes one document, leaves a second as a draft, and sends
 * the type to two new users. Permission tests grant rights directly in the database and then
 * switch the session user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Organizations;
using Abp.UI;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using NPOI.XSSF.UserModel;
using Peltafen.Compliance.Documents;
using Peltafen.Compliance.Documents.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Organizations.Dto;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Storage;
using Xunit;
using static Peltafen.Compliance.Shared.DocumentConsts;

namespace Peltafen.Compliance.Tests.Documents
{
    public class DocumentAppServiceTests : ComplianceTestBase
    {
        private readonly IDocumentAppService _service;
        /// <summary>
        /// Id of the Politicas type that every created definition belongs to.
        /// </summary>
        private readonly long _typeId;

        public DocumentAppServiceTests()
        {
            _service = Resolve<IDocumentAppService>();
            // The session user is set as the type's owner.
            _typeId = Insert(new DocumentType { TenantId = AbpSession.TenantId.Value, DocumentName = "Politicas", UserId = AbpSession.UserId }).Id;
        }

        [Fact]
        public async Task A_document_is_created_as_a_draft_updated_and_edited()
        {
            var created = await CreateDocumentAsync("Politica de datos");

            // Passing the existing Id updates the draft in place; no Document bytes are sent, and
            // the stored file still holds the original bytes.
            var updated = await _service.CreateOrUpdateDocument(new CreateOrUpdateDocumentInput { DocumentDefinition = new DocumentDefinitionDto { Id = created.Id, DocumentType = _typeId, Title = "Politica de datos 2026", Type = DocumentConsts.DocumentType.WEB } });
            var edited = await _service.EditDocument(new GetDocumentDefinitionDto { Id = created.Id });

            // A new definition starts as version 1 in DRAFT, and its document number is its own
            // id.
            Assert.Equal((created.Id, 1, DocumentConsts.DocumentDefinitionState.DRAFT), (created.DocumentId, created.Version, created.State));
            Assert.Equal(("Politica de datos 2026", "Politicas"), (edited.Title, edited.DocumentTypeName));
            // OriginalDocumentDefinitionId points at the binary object that holds the body.
            var fileId = UsingDbContext(c => c.DocumentDefinitions.Single(d => d.Id == updated.Id).OriginalDocumentDefinitionId);
            Assert.Equal(new byte[] { 1, 2, 3 }, UsingDbContext(c => c.BinaryObjects.Single(b => b.Id == fileId).Bytes));
        }

        [Fact]
        public async Task The_definitions_of_a_type_are_found_and_exported_to_excel()
        {
            await CreateDocumentAsync("Politica de datos");
            // This definition has another type id, so the type filter must leave it out.
            Insert(new DocumentDefinition { TenantId = AbpSession.TenantId.Value, DocumentTypeId = _typeId + 100, Name = "Otro" });

            var found = await _service.FindDocumentDefinitions(new GetDocumentDefinitionsInputDto { DocumentType = _typeId, MaxResultCount = 10 });
            // The export has no paging input and puts the file in the temp file cache under a
            // token.
            var file = await _service.FindDocumentDefinitionsToExcel(new GetDocumentDefinitionsInputDto { DocumentType = _typeId });

            // Reads the first sheet back from the cached bytes with NPOI.
            var sheet = new XSSFWorkbook(new MemoryStream(Resolve<ITempFileCacheManager>().GetFile(file.FileToken))).GetSheetAt(0);
            Assert.Equal(1, found.TotalCount);
            Assert.StartsWith("DocumentDefinitionList", file.FileName);
            // The first data row is at index 2 and the title is in column 1, per the export's
            // layout.
            Assert.Equal("Politica de datos", sheet.GetRow(2).GetCell(1).StringCellValue);
        }

        [Fact]
        public async Task A_document_goes_through_validation_to_publication_and_a_new_version_is_deleted_with_it()
        {
            var document = await CreateDocumentAsync("Politica de datos");
            await _service.SendDocumentToValidate(document.Id);
            // After a rejection the document can be sent to validation again, which PublishAsync
            // does first.
            await _service.RejectValidationDocument(document.Id);
            await PublishAsync(document.Id);

            // A new version is started from the published document by its number.
            var version = await _service.NewDocumentVersion(new NewDocumentVersionInputDto { DocNumber = document.Id });
            await _service.DeleteDocument(new EntityDto<long>(version.Id));

            Assert.Equal((document.Id, 2, DocumentConsts.DocumentDefinitionState.DRAFT), (version.DocumentId, version.Version, version.State));
            // The anonymous projection runs in the query, and the tuple is built in memory after
            // AsEnumerable, because a tuple literal is not translated to SQL.
            Assert.Equal((DocumentConsts.DocumentDefinitionState.PUBLISHED, true), UsingDbContext(c => c.DocumentDefinitions.Where(d => d.Id == document.Id).Select(d => new { d.State, d.IsVisualizable }).AsEnumerable().Select(d => (d.State, d.IsVisualizable)).Single()));
            // Every definition of the document, the published one included, ends soft-deleted.
            Assert.True(UsingDbContext(c => c.DocumentDefinitions.Where(d => d.DocumentId == document.Id).All(d => d.IsDeleted)));
        }

        [Fact]
        public async Task A_step_from_another_state_or_without_the_mandatory_test_is_refused()
        {
            var document = await CreateDocumentAsync("Politica de datos");

            // Publishing straight from DRAFT is refused, and the message names both states.
            var publish = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.PublishDocument(document.Id));
            // With true as the second argument and no questions added, sending is refused, because
            // the definition has a mandatory test.
            var withoutTest = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.SendDocumentToValidate(document.Id, true));
            // A new version of a draft is refused.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.NewDocumentVersion(new NewDocumentVersionInputDto { DocNumber = document.Id }));
            await _service.SendDocumentToValidate(document.Id);
            // Once sent to validation, the definition can no longer be updated.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateOrUpdateDocument(new CreateOrUpdateDocumentInput { DocumentDefinition = new DocumentDefinitionDto { Id = document.Id, DocumentType = _typeId, Title = "X" } }));

            Assert.Equal("The document is DRAFT and can not go to PUBLISHED.", publish.Message);
            Assert.Equal("The document's test is mandatory: add its questions first.", withoutTest.Message);
        }

        [Fact]
        public async Task An_editor_cannot_validate_nor_publish_a_module_user_cannot_export_nor_upload_and_a_user_without_the_modules_is_refused()
        {
            var document = await CreateDocumentAsync("Politica de datos");
            await _service.SendDocumentToValidate(document.Id);
            // The editor gets the module and editor rights, the plain user gets only the module,
            // and the third user gets neither.
            var editor = CreateUser("editor");
            Grant(editor, AppPermissions.TFTModule, AppPermissions.TFTModule_DocumentEditor);
            var plain = CreateUser("plain");
            Grant(plain, AppPermissions.TFTModule);
            var nobody = CreateUser("nobody");

            AbpSession.UserId = editor;
            // The editor may edit but may not validate or publish.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.ValidateDocument(document.Id));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.PublishDocument(document.Id));
            await _service.EditDocument(new GetDocumentDefinitionDto { Id = document.Id });
            AbpSession.UserId = plain;
            // A user with only the module can neither export lists nor upload bodies.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.FindDocumentDefinitionsToExcel(new GetDocumentDefinitionsInputDto()));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.FindDocumentsToExcel(new GetDocumentsInputDto()));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.SaveDocument(Form(new byte[] { 7 }, "otro.pdf", document.EncodedName), "otro.pdf", document.EncodedName));
            AbpSession.UserId = nobody;
            // A user without the module is refused even for editing.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.EditDocument(new GetDocumentDefinitionDto { Id = document.Id }));
        }

        [Fact]
        public async Task An_uploaded_body_becomes_the_file_of_its_definition_and_one_without_a_definition_is_dropped()
        {
            var document = await CreateDocumentAsync("Manual");

            // The upload is a form with the body in base64, the file name and the definition's
            // encoded name; the returned name becomes the definition's FileName.
            var name = await _service.SaveDocument(Form(new byte[] { 9, 8 }, "manual.pdf", document.EncodedName), "manual.pdf", document.EncodedName);
            // An id that matches no definition raises no error.
            await _service.SaveDocument(Form(new byte[] { 7 }, "otro.pdf", "unknown"), "otro.pdf", "unknown");

            var definition = UsingDbContext(c => c.DocumentDefinitions.Single(d => d.Id == document.Id));
            // The uploader is the session user, admin.
            Assert.Equal((name, "admin"), (definition.FileName, definition.UploaderUserName));
            Assert.Equal(new byte[] { 9, 8 }, UsingDbContext(c => c.BinaryObjects.Single(b => b.Id == definition.OriginalDocumentDefinitionId).Bytes));
            // Binary descriptions start with the file name, so finding none for otro.pdf shows the
            // body without a definition was not stored.
            Assert.False(UsingDbContext(c => c.BinaryObjects.Any(b => b.Description.StartsWith("otro.pdf"))));
        }

        [Fact]
        public async Task Test_questions_are_kept_on_the_latest_version_with_their_answers()
        {
            var document = await CreateDocumentAsync("Politica de datos");
            // Id 0 asks for new questions, so two are created.
            await _service.CreateOrUpdateDocumentTestDefinition(document.Id, new List<DocumentTestQuestionDefinitionDto> { Question(0, 1, "Quien firma?"), Question(0, 2, "Vigencia?") });
            // The lowest id is the first question created.
            var first = UsingDbContext(c => c.DocumentTestQuestionDefinitions.OrderBy(q => q.Id).First().Id);
            Insert(new DocumentTestAnswerDefinition { TenantId = AbpSession.TenantId.Value, DocumentTestQuestionId = first, AnswerVale = "El director", CorrectAnswer = true });

            // Sending only the first question, with its id, changes its text, drops the other
            // question, and keeps the first question's answer.
            await _service.CreateOrUpdateDocumentTestDefinition(document.Id, new List<DocumentTestQuestionDefinitionDto> { Question(first, 1, "Quien firma la politica?") });
            var test = _service.GetDocumentTestDefinition(document.Id).Items.Single();

            Assert.Equal(("Quien firma la politica?", document.Id), (test.QuestionText, test.DocumentDefinitionId));
            Assert.Equal(("El director", first), (test.Answers.Single().AnswerVale, test.Answers.Single().DocumentTestQuestionId));
            // After publishing and starting version 2, questions saved under the document id go to
            // the latest version, so only the new question is listed.
            await PublishAsync(document.Id);
            await _service.NewDocumentVersion(new NewDocumentVersionInputDto { DocNumber = document.Id });
            await _service.CreateOrUpdateDocumentTestDefinition(document.Id, new List<DocumentTestQuestionDefinitionDto> { Question(0, 1, "Vigencia?") });
            Assert.Equal("Vigencia?", _service.GetDocumentTestDefinition(document.Id).Items.Single().QuestionText);
        }

        [Fact]
        public async Task A_distribution_sends_the_published_documents_to_the_users_and_keeps_the_levels_and_units()
        {
            var (documentId, reader) = await DistributeAsync();

            // Each user gets its own Document copy; only one exists for the reader, so the draft
            // Borrador was not sent.
            var copy = UsingDbContext(c => c.Documents.Single(d => d.UserId == reader));
            Assert.Equal((reader, documentId, true, DocumentState.SENT), (copy.UserId, copy.DocumentDefinitionId, copy.ProcessingStatus, copy.DocumentState));
            // The copy carries the definition's bytes.
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.FileContent);
            // A user test is made for each copy, with TestId pointing at the definition.
            Assert.Equal(documentId, UsingDbContext(c => c.UserTests.Single(t => t.UserId == reader).TestId));
            Assert.Equal("Gerencia", (await _service.GetDistributionLevels(_typeId)).Items.Single().Name);
            Assert.Equal(new[] { "Ventas" }, (await _service.GetDistributionOu(_typeId)).Items);
            // Without users the sending fails, and the levels are not replaced.
            await Assert.ThrowsAnyAsync<Exception>(() => _service.CreateOrUpdateDistribution(new DistributionInputDto { DocumentTypeId = _typeId, Select = new DistributionSelectDto { Levels = new List<string> { "Operacion" } } }));
            Assert.Equal("Gerencia", (await _service.GetDistributionLevels(_typeId)).Items.Single().Name);
        }

        [Fact]
        public async Task A_reader_finds_reads_and_assesses_the_documents_sent_to_it()
        {
            var (documentId, reader) = await DistributeAsync();
            var userTest = UsingDbContext(c => c.UserTests.Single(t => t.UserId == reader).Id);
            // The colleague's test shows that the assessment ignores tests of other users.
            var colleagueTest = UsingDbContext(c => c.UserTests.Single(t => t.UserId != reader).Id);
            AbpSession.UserId = reader;

            var found = await _service.FindDocuments(new GetDocumentsInputDto { DocumentType = _typeId, MaxResultCount = 10 });
            var file = await _service.FindDocumentsToExcel(new GetDocumentsInputDto());
            var read = await _service.ReadDocument(new GetDocumentDefinitionDto { Id = documentId });
            // One answer is for the reader's test and one for the colleague's, with scores 5 and
            // 9.
            await _service.SaveAssessment(new List<AnswerSelectedInputDto> { new AnswerSelectedInputDto { UserTestId = userTest, Score = 5, CorrectAnswers = new List<long> { 41 } }, new AnswerSelectedInputDto { UserTestId = colleagueTest, Score = 9, CorrectAnswers = new List<long> { 42 } } }, documentId);

            Assert.Equal(new[] { "Politica de datos" }, found.Items.Select(d => d.Description).Distinct());
            Assert.StartsWith("DocumentList", file.FileName);
            // Reading moves the reader's copy to ASSESS.
            Assert.Equal(("Politicas", DocumentState.ASSESS), (read.DocumentDefinition.DocumentTypeName, UsingDbContext(c => c.Documents.Single(d => d.Id == read.Document.Id && d.UserId == reader).DocumentState)));
            // Ordered by user id, the colleague (created first) keeps 0 and the reader has 5; the
            // 9 sent for the colleague is ignored.
            Assert.Equal(new[] { 0m, 5m }, UsingDbContext(c => c.UserTests.OrderBy(t => t.UserId).Select(t => t.QuestionScore).ToArray()));
            Assert.True(UsingDbContext(c => c.UserTestAnswersSelected.Single(a => a.UserTestId == userTest && a.DocumentTestAnswerId == 41).CorrectAnswer));
            Assert.False(UsingDbContext(c => c.UserTestAnswersSelected.Any(a => a.UserTestId == colleagueTest)));
        }

        [Fact]
        public async Task A_type_is_created_with_its_users_who_are_listed_by_level_and_unit()
        {
            // The Ventas unit has the Gerencia level, and both the session user and the reader
            // join it.
            var (ventas, _) = CreateUnitWithLevel("Ventas", "Gerencia");
            var reader = CreateUser("lector");
            AddToUnit(AbpSession.UserId.Value, ventas);
            AddToUnit(reader, ventas);

            // Creates a non-global type with one chosen user; the session user is added as its
            // creator.
            await _service.CreateOrUpdateDocumentType(new CreateOrUpdateDocumentTypeInput { DocumentTypeDefinition = new DocumentTypeDto { DocumentName = "Manuales", IsGlobal = false }, IsGlobal = false, Users = new List<long> { reader } });
            var typeId = UsingDbContext(c => c.DocumentTypes.Single(t => t.DocumentName == "Manuales").Id);
            // The type keeps one distribution level, Gerencia, which is the level of the unit both
            // users are in.
            var level = UsingDbContext(c => c.DocumentDistributionLevels.Single(d => d.DocumentTypeId == typeId).Name);
            // Rows are ordered by id, so the creator's row comes first, then the chosen user's.
            var typeUsers = UsingDbContext(c => c.UserDocumentTypes.Where(u => u.DocumentTypeId == typeId).OrderBy(u => u.Id).AsEnumerable().Select(u => (u.UserId, u.IsCreator)).ToArray());
            var type = await _service.GetDocumentType(typeId);
            // OrganizationUnit carries the type id and OrganizationGroup carries the unit name.
            var users = await _service.DocumentTypeUsersToSelect(new UsersInputDto { OrganizationUnit = typeId, OrganizationGroup = "Ventas", MaxResultCount = 10 });
            var none = await _service.DocumentTypeUsersToSelect(new UsersInputDto { OrganizationUnit = typeId, OrganizationGroup = "Compras", MaxResultCount = 10 });
            var other = CreateUser("otro");
            // The update lists the reader and another user, and the type's users are replaced by
            // them, the creator's row included.
            await _service.CreateOrUpdateDocumentType(new CreateOrUpdateDocumentTypeInput { DocumentTypeDefinition = new DocumentTypeDto { Id = typeId, DocumentName = "Manuales", UserId = AbpSession.UserId }, IsGlobal = false, Users = new List<long> { reader, other } });

            Assert.Equal(new[] { (AbpSession.UserId.Value, true), (reader, false) }, typeUsers);
            Assert.Equal(new[] { reader, other }, UsingDbContext(c => c.UserDocumentTypes.Where(u => u.DocumentTypeId == typeId).Select(u => u.UserId).OrderBy(u => u).ToArray()));
            Assert.Equal("Gerencia", level);
            // The type was read before the update, when it had two users.
            Assert.Equal(2, type.Users.Length);
            Assert.Equal(new[] { "admin", "lector" }, users.Items.Select(u => u.Name));
            Assert.Equal(0, none.TotalCount);
            // Types are sorted by DocumentName.
            Assert.Equal(new[] { "Manuales", "Politicas" }, (await _service.GetDocumentTypes(new PagedAndSortedInputDto { Sorting = "DocumentName", MaxResultCount = 10 })).Items.Select(t => t.DocumentName));
            // A type whose users cannot be given is refused and not kept.
            await Assert.ThrowsAsync<AbpException>(() => _service.CreateOrUpdateDocumentType(new CreateOrUpdateDocumentTypeInput { DocumentTypeDefinition = new DocumentTypeDto { DocumentName = "Fantasma" }, IsGlobal = false, Users = new List<long> { other + 1000 } }));
            Assert.False(UsingDbContext(c => c.DocumentTypes.Any(t => t.DocumentName == "Fantasma")));
        }

        [Fact]
        public async Task Global_types_are_not_offered_to_users_and_levels_are_found_by_their_values()
        {
            // A global type with no owner.
            var global = Insert(new DocumentType { TenantId = AbpSession.TenantId.Value, DocumentName = "Codigo de etica", IsGlobal = true }).Id;
            CreateUnitWithLevel("Ventas", "Gerencia");
            CreateUnitWithLevel("Compras", "Operacion");

            var types = await _service.GetDocumentTypesToUsers(new PagedAndSortedInputDto { MaxResultCount = 10 });
            // The level Gerencia was given the value Ger, and Filter Ger finds it.
            var levels = await _service.FindLevels(new PagedAndFilteredInputDto { Filter = "Ger", MaxResultCount = 10 });

            Assert.Equal(new[] { "Politicas" }, types.Items.Select(t => t.DocumentName));
            Assert.Equal(new[] { "Gerencia" }, levels.Items.Select(l => l.Name));
            // Unit names are sorted, since their order is not fixed.
            Assert.Equal(new[] { "Compras", "Ventas" }, (await _service.GetOrganizationUnits()).Items.Select(o => o.DisplayName).OrderBy(n => n));
            // A type without an owner and without users has none to show.
            Assert.Empty((await _service.GetDocumentType(global)).Users);
            Assert.Equal(0, (await _service.DocumentTypeUsersToSelect(new UsersInputDto { OrganizationUnit = global, MaxResultCount = 10 })).TotalCount);
        }

        [Fact]
        public async Task A_level_kept_with_its_values_is_found_by_them()
        {
            // The level is created through the organization unit service with the value GER and a
            // short and a long description.
            await Resolve<IOrganizationUnitAppService>().CreateOrUpdateLevel(new EditLevelInput { Name = "Gerencia", Valor = "GER", ValorDesCta = "Gcia", ValorDescLg = "Gerencia general" });

            // The filter GER is the level's value.
            var levels = await _service.FindLevels(new PagedAndFilteredInputDto { Filter = "GER", MaxResultCount = 10 });

            Assert.Equal("Gerencia", Assert.Single(levels.Items).Name);
        }

        [Fact]
        public async Task The_documents_job_notifies_the_readers_of_documents_sent_or_edited_in_the_last_60_days()
        {
            var (_, reader) = await DistributeAsync();
            var old = CreateUser("antiguo");
            // This copy was created 90 days ago and last edited 61 days ago, outside the 60-day
            // window, so its user is not notified.
            Insert(new Document { TenantId = AbpSession.TenantId.Value, UserId = old, DocumentTypeId = _typeId, IsActive = true, IsAvailable = true, Created = DateTime.Now.AddDays(-90), Edited = DateTime.Now.AddDays(-61) });
            var job = Resolve<DocumentsJob>();

            // DoWorkAsync is not public, so it is invoked by reflection and its returned Task is
            // awaited.
            await (Task)typeof(DocumentsJob).GetMethod("DoWorkAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(job, null);

            var notified = UsingDbContext(c => c.UserNotifications.Select(n => n.UserId).ToList());
            var data = UsingDbContext(c => c.TenantNotifications.First().Data);
            // Both users of the distribution are notified and the old copy's user is not.
            Assert.Equal(new[] { UsingDbContext(c => c.Users.Single(u => u.UserName == "colega").Id), reader }, notified.OrderBy(u => u));
            // The sender is the session user, written as user id, @, tenant id.
            Assert.Contains("\"from\":[\"" + AbpSession.UserId + "@" + AbpSession.TenantId + "\"]", data);
            // The definition's title is sent as the file name.
            Assert.Contains("\"fileName\":\"Politica de datos\"", data);
        }

        /// <summary>
        /// Makes a draft WEB definition with the body 1, 2, 3 and a mandatory test; the other steps
        /// take the Id of the returned DTO.
        /// </summary>
        private Task<DocumentDefinitionDto> CreateDocumentAsync(string title)
        {
            return _service.CreateOrUpdateDocument(new CreateOrUpdateDocumentInput
            {
                DocumentDefinition = new DocumentDefinitionDto { DocumentType = _typeId, Title = title, Type = DocumentConsts.DocumentType.WEB, Document = new byte[] { 1, 2, 3 }, MandatoryTest = true }
            });
        }

        /// <summary>
        /// The order matters: publishing is refused from DRAFT, so the document passes through
        /// validation and a publish request first.
        /// </summary>
        private async Task PublishAsync(long id)
        {
            await _service.SendDocumentToValidate(id);
            await _service.ValidateDocument(id);
            await _service.SendDocumentToPublish(id);
            await _service.PublishDocument(id);
        }

        /// <summary>
        /// Borrador stays a draft so the distribution must skip it, and the colleague is created
        /// before the reader, which the ordering by user id relies on; the reader gets module and
        /// reader rights only after the distribution.
        /// </summary>
        private async Task<(long DocumentId, long Reader)> DistributeAsync()
        {
            var document = await CreateDocumentAsync("Politica de datos");
            await PublishAsync(document.Id);
            await CreateDocumentAsync("Borrador");
            var colleague = CreateUser("colega");
            var reader = CreateUser("lector");
            CreateUnitWithLevel("Ventas", "Gerencia");
            await _service.CreateOrUpdateDistribution(new DistributionInputDto
            {
                DocumentTypeId = _typeId,
                Users = new List<long> { colleague, reader },
                Select = new DistributionSelectDto { Levels = new List<string> { "Gerencia" }, OrganizationUnits = new List<string> { "Ventas" } }
            });
            Grant(reader, AppPermissions.TFTModule, AppPermissions.TFTModule_Reader);
            return (document.Id, reader);
        }

        /// <summary>
        /// Writes granted user permission rows for the session tenant straight to the database.
        /// </summary>
        private void Grant(long userId, params string[] permissions)
        {
            UsingDbContext(c =>
            {
                c.UserPermissions.AddRange(permissions.Select(p => new UserPermissionSetting { TenantId = AbpSession.TenantId, UserId = userId, Name = p, IsGranted = true }));
                return c.SaveChanges();
            });
        }

        /// <summary>
        /// Adds and saves the entity in its own context, and returns it with its generated key set.
        /// </summary>
        private T Insert<T>(T entity) where T : class
        {
            return UsingDbContext(c =>
            {
                c.Add(entity);
                c.SaveChanges();
                return entity;
            });
        }

        /// <summary>
        /// The level's value is the first three letters of its name, so a shorter name throws; the
        /// unit is saved first so that its id exists for the details row linking it to the level.
        /// </summary>
        private (long Unit, long Level) CreateUnitWithLevel(string unitName, string levelName)
        {
            return UsingDbContext(c =>
            {
                var level = c.Levels.Add(new Level { TenantId = AbpSession.TenantId, Name = levelName, Valor = levelName.Substring(0, 3) }).Entity;
                var unit = c.OrganizationUnits.Add(new OrganizationUnit(AbpSession.TenantId, unitName)).Entity;
                c.SaveChanges();
                c.OrganizationUnitDetails.Add(new OrganizationUnitDetails { TenantId = AbpSession.TenantId, OrganizationUnitId = unit.Id, LevelId = level.Id });
                c.SaveChanges();
                return (unit.Id, level.Id);
            });
        }

        private void AddToUnit(long userId, long unitId)
        {
            Insert(new UserOrganizationUnit { TenantId = AbpSession.TenantId, UserId = userId, OrganizationUnitId = unitId });
        }

        /// <summary>
        /// Each question is worth 5 points; an id of 0 asks for a new question.
        /// </summary>
        private static DocumentTestQuestionDefinitionDto Question(long id, int order, string text)
        {
            return new DocumentTestQuestionDefinitionDto { Id = id, QuestionOrder = order, QuestionText = text, Points = 5 };
        }

        private static IFormCollection Form(byte[] body, string fileName, string id)
        {
            // The form fields the upload reads: the body as base64 text, the file name, and id
            // holding the definition's encoded name.
            return new FormCollection(new Dictionary<string, StringValues> { ["body"] = Convert.ToBase64String(body), ["filename"] = fileName, ["id"] = id });
        }
    }
}
