/*
 * Handles the host's tenant administration: listing, filtering and exporting tenants, creating
 * tenants empty or cloned from a template tenant, editing, deleting, setting per-tenant features
 * and unlocking a tenant's admin user. On the cloning path, CreateTenant first has TenantManager
 * create the tenant and its admin. Then, in a separate unit of work running as host, it reads the
 * template tenant's rows and inserts copies under the new tenant id. New rows get new ids, so each
 * step records old-to-new id pairs in private mapping lists that later steps look up. Roles,
 * levels and organization units must therefore be copied before anything that references them. The
 * private Make and Copy helpers share those lists with CreateTenant, and a row whose reference has
 * no mapping is skipped, not copied.
 */
using System;
using System.Linq;
using Abp;
using Abp.Application.Services.Dto;
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Localization;
using Abp.MultiTenancy;
using Abp.Runtime.Security;
using Abp.UI;
using Peltafen.Compliance.Editions;
using Peltafen.Compliance.MultiTenancy.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Authorization.Roles;
using Abp.Domain.Uow;
using Abp.Events.Bus;
using Abp.Organizations;
using Abp.Zero;
using Abp.Zero.Configuration;
using Castle.Core.Internal;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Editions.Dto;
using Peltafen.Compliance.Documents;
using Peltafen.Compliance.MultiTenancy.Export;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Pyc.Core;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Url;
using Abp.ObjectMapping;

namespace Peltafen.Compliance.MultiTenancy
{
    /// <summary>
    /// Every method needs this permission. A method carrying its own AbpAuthorize attribute needs
    /// that permission as well, since ABP checks both the class and the method attributes.
    /// </summary>
    [AbpAuthorize(AppPermissions.Pages_Tenants)]
    public class TenantAppService : ComplianceAppServiceBase, ITenantAppService
    {
        /// <summary>
        /// Filled by property injection after construction, not by the constructor below.
        /// </summary>
        public IAppUrlService AppUrlService { get; set; }
        public IEventBus EventBus { get; set; }

        /// <summary>
        /// Repositories and managers used mostly by the template copy; each is assigned once in the
        /// constructor and only read afterwards.
        /// </summary>
        private IRepository<PycGroup, long> _pycGroupRepository;
        private IRepository<PycChapter, long> _pycChapterRepository;
        private IRepository<DocumentType, long> _documentTypeRepository;
        private IRepository<UserDocumentType, long> _userDocumentTypeRepository;
        private IDocumentManager _documentManager;
        private IRepository<DocumentDefinition, long> _documentDefinitionRepository;
        private IBinaryObjectManager _binaryObjectManager;
        private IRepository<DocumentTestQuestionDefinition, long> _testRepository;
        private IRepository<DocumentDistributionLevel, long> _distributionLevelRepository;
        private IRepository<DocumentDistributionOu, long> _distributionOuRepository;
        private RoleManager _roleManager;
        private IRepository<OrganizationUnit, long> _organizationUnitRepository;
        private IRepository<OrganizationUnitRole, long> _organizationUnitRoleRepository;
        private IRepository<OrganizationUnitDetails, long> _organizationUnitDetailsRepository;
        private IRepository<UserPosition, long> _userPositionRepository;
        private IRepository<Level, long> _levelRepository;
        private ITenantListExcelExporter _tenantListExcelExporter;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private IRepository<IdentificationType, long> _identifitacionTypesRepository;
        /// <summary>
        /// Uses the default int primary key, unlike the long-keyed repositories above.
        /// </summary>
        private IRepository<Empresa> _empresaRepository;

        /// <summary>
        /// Every dependency arrives here except AppUrlService and EventBus, which are injected as
        /// properties.
        /// </summary>
        public TenantAppService(
            ITenantListExcelExporter tenantListExcelExporter,
            IUnitOfWorkManager unitOfWorkManager,
            IRepository<PycGroup, long> pycGroupRepository,
            IRepository<PycChapter, long> pycChapterRepository,
            IRepository<DocumentType, long> documentTypeRepository,
            IRepository<UserDocumentType, long> userDocumentTypeRepository,
            IDocumentManager documentManager,
            IRepository<DocumentDefinition, long> documentDefinitionRepository,
            IBinaryObjectManager binaryObjectManager,
            IRepository<DocumentTestQuestionDefinition, long> testRepository,
            IRepository<DocumentDistributionLevel, long> distributionLevelRepository,
            IRepository<DocumentDistributionOu, long> distributionOuRepository,
            RoleManager roleManager,
            IRepository<OrganizationUnit, long> organizationUnitRepository,
            IRepository<OrganizationUnitRole, long> organizationUnitRoleRepository,
            IRepository<OrganizationUnitDetails, long> organizationUnitDetailsRepository,
            IRepository<UserPosition, long> userPositionRepository,
            IRepository<Level, long> levelRepository,
            IRepository<IdentificationType, long> identifitacionTypesRepository,
            IRepository<Empresa> empresaRepository
        )
        {
            _pycGroupRepository = pycGroupRepository;
            _pycChapterRepository = pycChapterRepository;
            _documentTypeRepository = documentTypeRepository;
            _userDocumentTypeRepository = userDocumentTypeRepository;
            _documentManager = documentManager;
            _documentDefinitionRepository = documentDefinitionRepository;
            _binaryObjectManager = binaryObjectManager;
            _testRepository = testRepository;
            _distributionLevelRepository = distributionLevelRepository;
            _distributionOuRepository = distributionOuRepository;
            _roleManager = roleManager;
            _organizationUnitRepository = organizationUnitRepository;
            _organizationUnitRoleRepository = organizationUnitRoleRepository;
            _organizationUnitDetailsRepository = organizationUnitDetailsRepository;
            _userPositionRepository = userPositionRepository;
            _levelRepository = levelRepository;
            _tenantListExcelExporter = tenantListExcelExporter;
            _unitOfWorkManager = unitOfWorkManager;
            _identifitacionTypesRepository = identifitacionTypesRepository;
            _empresaRepository = empresaRepository;
        }

        /// <summary>
        /// Builds one query by stacking optional filters; each filter applies only when its input
        /// field is set, and all applied filters must hold together.
        /// </summary>
        public async Task<PagedResultDto<TenantListDto>> GetTenants(GetTenantsInput input)
        {
            // Filter matches as a substring of either TenancyName or Name, while Services must
            // match exactly.
            var query = TenantManager.Tenants
                .WhereIf(!input.Filter.IsNullOrWhiteSpace(),
                    t => t.TenancyName.Contains(input.Filter) || t.Name.Contains(input.Filter))
                .WhereIf(input.CreationDateStart.HasValue,
                    t => t.CreationTime >= input.CreationDateStart.Value)
                .WhereIf(input.CreationDateEnd.HasValue,
                    t => t.CreationTime <= input.CreationDateEnd.Value)
                .WhereIf(!input.Services.IsNullOrWhiteSpace(),
                    t => t.Services == input.Services);

            // Both date bounds are inclusive. SpecifyKind only labels the given value as UTC
            // without shifting it, so a value of 14:00 is compared as 14:00 UTC whatever its
            // original kind.
            if (input.SubscriptionEndDateStart != null)
            {
                query = query.Where(u => u.SubscriptionEndDateUtc >= DateTime.SpecifyKind(input.SubscriptionEndDateStart.Value, DateTimeKind.Utc));
            }

            if (input.SubscriptionEndDateEnd != null)
            {
                query = query.Where(u => u.SubscriptionEndDateUtc <= DateTime.SpecifyKind(input.SubscriptionEndDateEnd.Value, DateTimeKind.Utc));
            }

            // Tenants with no subscription end date match neither NotPaid nor Paid; any other
            // payment type adds no filter.
            if (input.SubscriptionPaymentType == SubscriptionPaymentType.NotPaid)
            {
                query = query.Where(u => u.SubscriptionEndDateUtc != null && u.SubscriptionEndDateUtc <= DateTime.UtcNow);
            }
            else if (input.SubscriptionPaymentType == SubscriptionPaymentType.Paid)
            {
                query = query.Where(u => u.SubscriptionEndDateUtc != null && u.SubscriptionEndDateUtc > DateTime.UtcNow);
            }

            // An EditionId of 0 means no edition was chosen, so the edition-time filters run only
            // for a real edition; with 0, only NonAssignedOne filters, keeping tenants with no
            // edition.
            if (input.EditionId != 0)
            {
                if (input.EditionTimeType == SubscribableEditionTimeType.ExpiredEdition)
                {
                    query = query.Where(u => u.SubscriptionEndDateUtc <= DateTime.UtcNow && u.EditionId == input.EditionId);
                }
                else if (input.EditionTimeType == SubscribableEditionTimeType.WillBeExpiredEdition)
                {
                    query = query.Where(u => u.SubscriptionEndDateUtc > DateTime.UtcNow && u.EditionId == input.EditionId);
                }
                else if (input.EditionTimeType == SubscribableEditionTimeType.StillActiveEdition)
                {
                    // Unlike WillBeExpiredEdition, a tenant of this edition with no end date
                    // counts as still active.
                    query = query.Where(u => u.EditionId == input.EditionId && (u.SubscriptionEndDateUtc == null || u.SubscriptionEndDateUtc > DateTime.UtcNow));
                }
                else if (input.EditionTimeType == SubscribableEditionTimeType.AlreadyExpiredEdition)
                {
                    query = query.Where(u => u.SubscriptionEndDateUtc == null || u.SubscriptionEndDateUtc <= DateTime.UtcNow);
                }
            }
            else if (input.EditionTimeType == SubscribableEditionTimeType.NonAssignedOne)
            {
                query = query.Where(u => u.EditionId == null);
            }

            // Create keeps tenants that have their own connection string, NonCreate keeps those
            // whose string is null or empty; other values add no filter.
            if (input.CreateTenantDb == TenantDbCreationMethod.Create)
            {
                query = query.Where(u => u.ConnectionString != null && u.ConnectionString != "");
            }
            else if (input.CreateTenantDb == TenantDbCreationMethod.NonCreate)
            {
                query = query.Where(u => u.ConnectionString == null || u.ConnectionString == "");
            }

            // The count runs before paging, so it is the total of all matches: 45 matches with a
            // page of 10 skipping 20 return items 21 to 30 and a count of 45.
            var tenantCount = await query.CountAsync();
            // Newest tenants come first; PageBy applies the skip and take carried by the input.
            var tenants = await query.OrderByDescending(u=>u.CreationTime).PageBy(input).ToListAsync();

            return new PagedResultDto<TenantListDto>(
                tenantCount,
                ObjectMapper.Map<List<TenantListDto>>(tenants)
            );
        }

        /// <summary>
        /// Template tenants are those whose Services value is exactly "Template"; all of them are
        /// returned, newest first, without paging.
        /// </summary>
        public async Task<ListResultDto<TenantListDto>> GetTenantsTemplates()
        {
            var query = TenantManager.Tenants.Where(t => t.Services == "Template");

            var tenants = await query.OrderByDescending(u => u.CreationTime).ToListAsync();

            return new ListResultDto<TenantListDto>(ObjectMapper.Map<List<TenantListDto>>(tenants));
        }

        /// <summary>
        /// Loads every tenant, maps them to list DTOs and hands them to the exporter, whose file
        /// descriptor is returned to the caller.
        /// </summary>
        public async Task<FileDto> GetTenantsToExcel(GetTenantsInput input)
        {
            var tenants = await TenantManager.Tenants.ToListAsync();

            var tenantListDtos = ObjectMapper.Map<List<TenantListDto>>(tenants);

            var fileDto = _tenantListExcelExporter.ExportToFile(tenantListDtos);

            return fileDto;
        }

        /// <summary>
        /// With the ambient unit of work disabled, tenant creation and the template copy are not
        /// one transaction. The copy runs in the unit of work begun further down, and an exception
        /// before its CompleteAsync discards every row copied in it.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Tenants_Create)]
        [UnitOfWork(IsDisabled = true)]
        public async Task CreateTenant(CreateTenantInput input)
        {
            // TemplateId.Value throws InvalidOperationException when no template is given, so this
            // method requires one. The returned id is the key every copied row is stamped with.
            var newTenantId = await TenantManager.CreateWithAdminUserAsync(input.TenancyName,
                input.Name,
                input.AdminPassword,
                input.AdminEmailAddress,
                input.IsActive,
                input.EditionId,
                input.ShouldChangePasswordOnNextLogin,
                input.SendActivationEmail,
                input.SubscriptionEndDateUtc?.ToUniversalTime(),
                input.IsInTrialPeriod,
                input.CreateTenantDb,
                input.AppUrlService,
                input.TemplateId.Value
            );

            // One unit of work holds the whole copy; nothing copied is committed until
            // CompleteAsync at the end.
            using (var uow = _unitOfWorkManager.Begin())
            {
                // Running as host with the MayHaveTenant filter off lets the queries reach the
                // template tenant's rows, so every query below filters by TenantId explicitly.
                using (_unitOfWorkManager.Current.SetTenantId(null))
                using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
                {
                    //recupereamos roles
                    var roles = await _roleManager.Roles.Where(r => r.TenantId == input.TemplateId.Value).ToListAsync();
                    // Old-to-new role id pairs, read later by organization-unit roles and user
                    // positions; roles must therefore be copied first.
                    var mappingRolIds = new List<MappingRolId>();
                    foreach (var role in roles)
                    {
                        var newRol = new Role()
                        {
                            TenantId = newTenantId,
                            DisplayName = role.DisplayName,
                            IsDefault = role.IsDefault,
                            IsStatic = role.IsStatic,
                            Name = role.Name,
                            NormalizedName = role.NormalizedName
                        };
                        // newRol.Id is recorded right below, so the mapping depends on this call
                        // having assigned the generated key.
                        await _roleManager.CreateAsync(newRol);

                        mappingRolIds.Add(new MappingRolId()
                        {
                            oldRolId = role.Id,
                            newRolId = newRol.Id
                        });

                    }

                    //recupereamos empresa
                    var empresaTemplate = await _empresaRepository.FirstOrDefaultAsync(c => c.TenantId == input.TemplateId.Value);
                    // A template without a company row yields a new tenant without one; only the
                    // first matching row is copied.
                    if(empresaTemplate != null)
                    {
                        var empresaNuevo = new Empresa();
                        empresaNuevo.TenantId = newTenantId;
                        empresaNuevo.Nombre = empresaTemplate.Nombre;
                        empresaNuevo.Email = empresaTemplate.Email;
                        empresaNuevo.ImageCorreo = empresaTemplate.ImageCorreo;
                        empresaNuevo.Web = empresaTemplate.Web;
                        empresaNuevo.BackgroundGraphicCard = empresaTemplate.BackgroundGraphicCard;
                        empresaNuevo.BackgroundGraphicCertificate = empresaTemplate.BackgroundGraphicCertificate;

                        await _empresaRepository.InsertAsync(empresaNuevo);
                    }

                    //datos del maestro
                    var levels = await _levelRepository.GetAllListAsync(o => o.TenantId == input.TemplateId.Value);
                    // Level mapping used by unit details, user positions and level distributions,
                    // so levels are copied before all of them.
                    var mappingLevelIds = new List<MappingLevelId>();
                    foreach(var level in levels)
                    {
                        var newLevel = new Level
                        {
                            TenantId= newTenantId,
                            Name = level.Name,
                            Level = level.Level
                        };

                        // InsertAndGetIdAsync makes newLevel.Id hold the generated key recorded
                        // just below.
                        await _levelRepository.InsertAndGetIdAsync(newLevel);

                        mappingLevelIds.Add(new MappingLevelId()
                        {
                            oldLevelId = level.Id,
                            newLevelId = newLevel.Id
                        });
                    }

                    //recupereamos ous
                    var ous = await _organizationUnitRepository.GetAllListAsync(o => o.TenantId == input.TemplateId.Value);
                    // Role links and details are loaded once for the whole template, and the
                    // helpers filter them in memory for each unit.
                    var ousRoles = await _organizationUnitRoleRepository.GetAllListAsync(r => r.TenantId == input.TemplateId.Value);
                    var ousDetails = await _organizationUnitDetailsRepository.GetAllListAsync(d => d.TenantId == input.TemplateId.Value);
                    var mappingOuIds = new List<MappingOuId>();
                    // Only root units start the copy. MakeAsync walks each root's Children, so a
                    // unit is copied only if it can be reached from a root through that
                    // collection.
                    foreach (var ou in ous.Where(x => x.ParentId == null))
                    {
                        await MakeAsync(newTenantId, ou, null, ousDetails, levels, mappingLevelIds, ousRoles, mappingRolIds, mappingOuIds);
                    }

                    // A position needs all three mappings. One whose role, level or unit was not
                    // copied is skipped instead of pointing at template ids.
                    var userPositions = await _userPositionRepository.GetAllListAsync(u => u.TenantId == input.TemplateId.Value);
                    foreach(var usePos in userPositions)
                    {
                        var rol = mappingRolIds.FirstOrDefault(m => m.oldRolId == usePos.RoleId);
                        var level = mappingLevelIds.FirstOrDefault(m => m.oldLevelId == usePos.LevelId);
                        var ou = mappingOuIds.FirstOrDefault(m => m.oldOuId == usePos.OuId);

                        if (rol == null || level == null || ou == null) continue;

                        var newUserPos = new UserPosition
                        {
                            TenantId = newTenantId,
                            Name = usePos.Name,
                            Order = usePos.Order,
                            LevelId = level.newLevelId,
                            OuId = ou.newOuId,
                            RoleId = rol.newRolId,
                        };

                        await _userPositionRepository.InsertAsync(newUserPos);

                    }

                    // Groups, chapters and document types are loaded once. The nested loops
                    // rebuild the group, chapter and type hierarchy under new ids, matching
                    // children by their template parent id.
                    var pycGroups = await _pycGroupRepository.GetAllListAsync(p => p.TenantId == input.TemplateId.Value);
                    var pycChapters = await _pycChapterRepository.GetAllListAsync(p => p.TenantId == input.TemplateId.Value);
                    var documentTypes = await _documentTypeRepository.GetAllListAsync(p => p.TenantId == input.TemplateId.Value);
                    // Shared across all chapters, so a definition can resolve a type copied under
                    // any earlier chapter; the user document types below read it too.
                    var mappingDocTypeIds = new List<MappingDocTypeId>();

                    foreach (var pycGroup in pycGroups)
                    {
                        var newPycGroup = new PycGroup
                        {
                            TenantId = newTenantId,
                            Name = pycGroup.Name,
                            Code = pycGroup.Code,
                            Abbr = pycGroup.Abbr,
                            Number = pycGroup.Number,
                            NumberText = pycGroup.NumberText
                        };

                        await _pycGroupRepository.InsertAndGetIdAsync(newPycGroup);

                        foreach (var pycChapter in pycChapters.Where(c => c.PycGroupId == pycGroup.Id))
                        {
                            // Reset for each chapter: it collects that chapter's definitions so
                            // their tests and distributions are copied after all of them exist.
                            var mappingDocDefinitions = new List<MappingDocDefinition>();

                            var newPycChapter = new PycChapter
                            {
                                TenantId = newTenantId,
                                PycGroupId = newPycGroup.Id,
                                Code = pycChapter.Code,
                                Name = pycChapter.Name,
                                Number = pycChapter.Number,
                            };

                            await _pycChapterRepository.InsertAndGetIdAsync(newPycChapter);

                            // Types are copied before the chapter's definitions because each
                            // definition's DocumentTypeId is looked up in mappingDocTypeIds.
                            foreach (var documentType in documentTypes.Where(c => c.PycChapterId == pycChapter.Id))
                            {
                                var newDocumentType = new DocumentType
                                {
                                    TenantId = newTenantId,
                                    PycChapterId = newPycChapter.Id,
                                    Active = documentType.Active,
                                    CanBeDownload = documentType.CanBeDownload,
                                    Code = documentType.Code,
                                    Color = documentType.Color,
                                    DateLimitDownload = documentType.DateLimitDownload,
                                    DateLimitReSign = documentType.DateLimitReSign,
                                    DaysBeforeToAlertReSign = documentType.DaysBeforeToAlertReSign,
                                    DaysBeforeToCheckExpire = documentType.DaysBeforeToCheckExpire,
                                    DaysBeforeToExpireToAlert = documentType.DaysBeforeToExpireToAlert,
                                    DaysExpireTraining = documentType.DaysExpireTraining,
                                    Declaration = documentType.Declaration,
                                    DeclarationSubtitle = documentType.DeclarationSubtitle,
                                    DescriptionText = documentType.DescriptionText,
                                    LimitedDownload = documentType.LimitedDownload,
                                    IsBlocking = documentType.IsBlocking,
                                    MailSubject = documentType.MailSubject,
                                    MandatorysOrder = documentType.MandatorysOrder,
                                    Name = documentType.Name,
                                    NameFileDocument = documentType.NameFileDocument,
                                    NextToBlock = documentType.NextToBlock,
                                    NumberDays = documentType.NumberDays,
                                    OrderView = documentType.OrderView,
                                    OrgChartOrder = documentType.OrgChartOrder,
                                    OrgChartView = documentType.OrgChartView,
                                    PendingOrder = documentType.PendingOrder,
                                    PriorWarning = documentType.PriorWarning,
                                    QualityOrder = documentType.QualityOrder,
                                    SafetyOrder = documentType.SafetyOrder,
                                    SamplingElements = documentType.SamplingElements,
                                    SendLevels = documentType.SendLevels,
                                    MailBody = documentType.MailBody,
                                    ShowCertificateResult = documentType.ShowCertificateResult,
                                    ShowFinalResult = documentType.ShowFinalResult,
                                    ShowPdfResult = documentType.ShowPdfResult,
                                    ShowQuestionsResult = documentType.ShowQuestionsResult,
                                    Slogan = documentType.Slogan,
                                    TrainingOrder = documentType.TrainingOrder,
                                    UseDynamicSend = documentType.UseDynamicSend,
                                    GPredefinedConfigType = documentType.GPredefinedConfigType,
                                    ActiveDoc = documentType.ActiveDoc,
                                    IdentificationPDF = documentType.IdentificationPDF,
                                    CertificatePDF = documentType.CertificatePDF,


                                };

                                // The generated id must exist at this point for the mapping
                                // recorded next.
                                await _documentTypeRepository.InsertAndGetIdAsync(newDocumentType);

                                mappingDocTypeIds.Add(new MappingDocTypeId()
                                {
                                    newDocTypeId = newDocumentType.Id,
                                    oldDocTypeId = documentType.Id
                                });
                            }

                            // Definitions are queried once per template chapter, not loaded up
                            // front like the groups and types.
                            var docDefinitions = await _documentDefinitionRepository.GetAllListAsync(d => d.TenantId == input.TemplateId.Value && d.PycChapterId == pycChapter.Id);
                            foreach (var docDefinition in docDefinitions.Where(d => d.TenantId == input.TemplateId.Value))
                            {
                                // The definition's file becomes a new binary object owned by the
                                // new tenant. If the template file is missing, a new object with
                                // null description and bytes is still saved.
                                var binaryObject = await _binaryObjectManager.GetOrNullAsync(docDefinition.OriginalDocumentDefinitionId);

                                var newBinaryObject = new BinaryObject()
                                {
                                    TenantId = newTenantId,
                                    Description = binaryObject?.Description,
                                    Bytes = binaryObject?.Bytes,
                                };

                                await _binaryObjectManager.SaveAsync(newBinaryObject);

                                // DocumentTypeId uses First, which throws
                                // InvalidOperationException if the definition's type was not
                                // copied, aborting the whole copy. IsVisualizable and
                                // VersionHomologated start false, and HomologotedVersion takes the
                                // template's Version.
                                var newDocDefinition = new DocumentDefinition
                                {
                                    TenantId = newTenantId,
                                    Version = docDefinition.Version,
                                    PycChapterId = newPycChapter.Id,
                                    DocumentTypeId = mappingDocTypeIds.First(d => d.oldDocTypeId == docDefinition.DocumentTypeId).newDocTypeId,
                                    DateOfCreation = docDefinition.DateOfCreation,
                                    EndingDate = docDefinition.EndingDate,
                                    EvaluationCriteria = docDefinition.EvaluationCriteria,
                                    IsActive = docDefinition.IsActive,
                                    IsCompliance = docDefinition.IsCompliance,
                                    IsThereQuestionDesempate = docDefinition.IsThereQuestionDesempate,
                                    IsVisualizable = false,
                                    Name = docDefinition.Name,
                                    OriginalDocumentDefinitionId = newBinaryObject.Id,
                                    StartingDate = docDefinition.StartingDate,
                                    SupportingDocumentIds = docDefinition.SupportingDocumentIds,
                                    HomologotedVersion = docDefinition.Version,
                                    VersionHomologated = false
                                };
                                // Inserted with its id before its children are copied, since
                                // CopyTestsAsync and CopyDistributionsAsync read
                                // NewDocumentDefinition.Id.
                                await _documentDefinitionRepository.InsertAndGetIdAsync(newDocDefinition);

                                // Child rows are fetched now by the template definition's id; the
                                // mapping keeps them so copies can be made later against the new
                                // definition.
                                var tests = await _testRepository.GetAllListAsync(t => t.TenantId == input.TemplateId.Value && t.DocumentDefinitionId == docDefinition.Id);
                                var distributionLevels = await _distributionLevelRepository.GetAllListAsync(l => l.TenantId == input.TemplateId.Value && l.DocumentDefinitionId == docDefinition.Id);
                                var distributionOus = await _distributionOuRepository.GetAllListAsync(l => l.TenantId == input.TemplateId.Value && l.DocumentDefinitionId == docDefinition.Id);

                                mappingDocDefinitions.Add(new MappingDocDefinition()
                                {
                                    OldDocumentDefinitionId = docDefinition.Id,
                                    NewDocumentDefinition = newDocDefinition,
                                    NewBinaryObject = newBinaryObject,
                                    Tests = tests,
                                    DistributionOus = distributionOus,
                                    DistributionLevels = distributionLevels,
                                });
                            }
                            // Runs only after every definition of the chapter is inserted, and
                            // distributions rely on the level and unit mappings completed earlier.
                            foreach (var documentMapping in mappingDocDefinitions)
                            {
                                await CopyTestsAsync(documentMapping);

                                await CopyDistributionsAsync(documentMapping, mappingLevelIds, mappingOuIds);
                            }
                        }
                    }

                    // A user document type is copied only if both its document type and its unit
                    // were copied; its other fields are carried over as they are.
                    var userDocTypes = await _userDocumentTypeRepository.GetAllListAsync(u => u.TenantId == input.TemplateId.Value);
                    foreach(var userDocType in userDocTypes)
                    {
                        var documentType = mappingDocTypeIds.FirstOrDefault(d => d.oldDocTypeId == userDocType.DocumentTypeId);
                        var ou = mappingOuIds.FirstOrDefault(m => m.oldOuId == userDocType.OuId);

                        if (documentType == null || ou == null) { continue; }

                        var newUserDocumentType = new UserDocumentType {
                            TenantId = newTenantId,
                            Completed = userDocType.Completed,
                            DateOfCompletion = userDocType.DateOfCompletion,
                            DocumentTypeId = documentType.newDocTypeId,
                            OuId = ou.newOuId,
                            UserId = userDocType.UserId
                        };
                        await _userDocumentTypeRepository.InsertAsync(newUserDocumentType);
                    }

                    // Identification types reference no other copied rows, so they are copied
                    // without any mapping.
                    var identificationTypes = await _identifitacionTypesRepository.GetAllListAsync(id => id.TenantId == input.TemplateId.Value);

                    foreach (var it in identificationTypes)
                    {
                        var newIt = new IdentificationType()
                        {
                            IdentificationTypeInt = it.IdentificationTypeInt,
                            IdentificationTypeSetupMandatory = it.IdentificationTypeSetupMandatory,
                            ItBelongsToDynamicTabPerson = it.ItBelongsToDynamicTabPerson,
                            Name = it.Name,
                            TenantId = newTenantId
                        };
                        await _identifitacionTypesRepository.InsertAsync(newIt);
                    }

                    // Every registered ITenantInitializer runs after the built-in copy, in
                    // ascending Order, inside the same unit of work and host context, receiving
                    // the template and new tenant ids.
                    var initializers = IocManager.Instance.ResolveAll<ITenantInitializer>();
                    foreach (var creator in initializers.OrderBy(x => x.Order))
                    {
                        await creator.InitializeTenantAsync(input.TemplateId.Value, newTenantId);
                    }
                }

                // Commits everything copied above in one step.
                await uow.CompleteAsync();
            }
        }

        /// <summary>
        /// Pairs a template role id with its copy's id; lookups are linear searches over the list.
        /// </summary>
        private class MappingRolId
        {
            public int oldRolId { get; set; }
            public int newRolId { get; set; }
        }

        /// <summary>
        /// The same pairing for levels, which use long keys.
        /// </summary>
        private class MappingLevelId
        {
            public long oldLevelId { get; set; }
            public long newLevelId { get; set; }
        }
        /// <summary>
        /// Filled while document types are copied and read by definitions and user document types.
        /// </summary>
        private class MappingDocTypeId
        {
            public long oldDocTypeId { get; set; }
            public long newDocTypeId { get; set; }
        }
        /// <summary>
        /// Filled by MakeAsync as each unit is inserted; read by user positions, distributions and
        /// user document types.
        /// </summary>
        private class MappingOuId
        {
            public long oldOuId { get; set; }
            public long newOuId { get; set; }
        }

        /// <summary>
        /// Carries a copied definition together with the template child rows fetched for it, so
        /// tests and distributions can be copied in a second pass.
        /// </summary>
        private class MappingDocDefinition
        {
            public long OldDocumentDefinitionId { get; set; }
            public DocumentDefinition NewDocumentDefinition { get; set; }
            public BinaryObject NewBinaryObject { get; set; }
            public List<DocumentTestQuestionDefinition> Tests { get; set; }
            public List<DocumentDistributionLevel> DistributionLevels { get; set; }
            public List<DocumentDistributionOu> DistributionOus { get; set; }
        }

        /// <summary>
        /// Creates a tenant with its admin and no template id, so no rows are copied from another
        /// tenant here.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Tenants_Create)]
        [UnitOfWork(IsDisabled = true)]
        public async Task CreateTenantTemplate(CreateTenantTemplateInput input)
        {
            await TenantManager.CreateWithAdminUserAsync(input.TenancyName, 
                input.Name,
                input.AdminPassword,
                input.AdminEmailAddress,
                input.IsActive,
                input.EditionId,
                input.ShouldChangePasswordOnNextLogin, 
                input.SendActivationEmail, 
                input.SubscriptionEndDateUtc?.ToUniversalTime(), 
                input.IsInTrialPeriod, 
                input.CreateTenantDb, 
                input.AppUrlService
            );
        }

        /// <summary>
        /// Only the tenant's Name changes; the tenant is fetched by templateId with no check that
        /// it is a template.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Tenants_Create)]
        public async Task UpdateTenantTemplate(string name, int templateId)
        {
            var tenant = await TenantManager.GetByIdAsync(templateId);
            tenant.Name = name;

            await TenantManager.UpdateAsync(tenant);
        }

        /// <summary>
        /// Copies one unit and then, depth first, its subtree. The copy is inserted under parentId
        /// (null for roots) and its mapping recorded, then its details and role links are copied,
        /// then each child is copied with the new id as parent. A parent is therefore mapped before
        /// any of its children.
        /// </summary>
        private async Task MakeAsync(int tenantId, OrganizationUnit ou, long? parentId, IList<OrganizationUnitDetails> ousDetails, IList<Level> levels, IList<MappingLevelId> mappingLevelIds, IList<OrganizationUnitRole> ousRoles, IList<MappingRolId> mappingRolIds, IList<MappingOuId> mappingOuIds)
        {
            OrganizationUnit entity = new()
            {
                TenantId = tenantId,
                Code = ou.Code,
                DisplayName = ou.DisplayName,
                ParentId = parentId,
            };

            // The generated id serves both as the mapping target and as the children's ParentId.
            var id = await _organizationUnitRepository.InsertAndGetIdAsync(entity);

            mappingOuIds.Add(new MappingOuId()
            {
                oldOuId = ou.Id,
                newOuId = id
            });

            await CopyOuDetailsAsync(ou.Id, ousDetails, tenantId, id, mappingLevelIds);

            await CopyOuRolesAsync(ou.Id, ousRoles, mappingRolIds, tenantId, id);

            // A null Children collection ends the branch; an empty one ends it through the loop
            // doing nothing.
            if (ou.Children == null)
            {
                return;
            }

            foreach (var child in ou.Children)
            {
                await MakeAsync(tenantId, child, id, ousDetails, levels, mappingLevelIds, ousRoles, mappingRolIds, mappingOuIds);
            }
        }

        /// <summary>
        /// Copies at most one details row per unit, the first whose OrganizationUnitId matches the
        /// template unit; a unit with none gets no details.
        /// </summary>
        private async Task CopyOuDetailsAsync(long oldOuId, IList<OrganizationUnitDetails> ousDetails, int tenantId, long newOuId, IList<MappingLevelId> mappingLevelIds)
        {
            OrganizationUnitDetails existOuDetail = ousDetails.FirstOrDefault(x => x.OrganizationUnitId == oldOuId);
            if (existOuDetail == null)
            {
                return;
            }

            // The details' level is the copy of the template's; details without a level (a root
            // unit's) keep none.
            var levelMapping = mappingLevelIds.FirstOrDefault(x => x.oldLevelId == existOuDetail.LevelId);

            // Every field is copied as is except the unit, tenant and level ids, which point to
            // the new tenant's rows.
            OrganizationUnitDetails details = new()
            {
                OrganizationUnitId = newOuId,
                TenantId = tenantId,
                Name = existOuDetail.Name,
                CEO = existOuDetail.CEO,
                Address = existOuDetail.Address,
                COFEPRIS = existOuDetail.COFEPRIS,
                Color = existOuDetail.Color,
                CommercialName = existOuDetail.CommercialName,
                FaxNumber = existOuDetail.FaxNumber,
                File = existOuDetail.File,
                Fine = existOuDetail.Fine,
                IdAdditional = existOuDetail.IdAdditional,
                ImageURL = existOuDetail.ImageURL,
                Location = existOuDetail.Location,
                MobilePhone = existOuDetail.MobilePhone,
                OuType = existOuDetail.OuType,
                PhoneNumber = existOuDetail.PhoneNumber,
                RFC = existOuDetail.RFC,
                Social = existOuDetail.Social,
                ID = existOuDetail.ID,
                IdentificationType = existOuDetail.IdentificationType,
                IsDefaultOu = existOuDetail.IsDefaultOu,
                IsDone = existOuDetail.IsDone,
                LevelId = levelMapping?.newLevelId,
                MailBody = existOuDetail.MailBody,
                MailSubject = existOuDetail.MailSubject,
                GPredefinedConfigType = existOuDetail.GPredefinedConfigType,
                GPredefinedConfigTypeFrom = existOuDetail.GPredefinedConfigTypeFrom,
                AplicaParaNPMigrado = existOuDetail.AplicaParaNPMigrado
            };

            await _organizationUnitDetailsRepository.InsertAsync(details);
        }

        /// <summary>
        /// Links the new unit to the copies of the template unit's roles; a link whose role has no
        /// copy is dropped.
        /// </summary>
        private async Task CopyOuRolesAsync(long oldOuId, IList<OrganizationUnitRole> ousRoles, IList<MappingRolId> mappingRolIds, int tenantId, long newOuId)
        {
            foreach (var rol in ousRoles.Where(x => x.OrganizationUnitId == oldOuId))
            {
                var mappingRol = mappingRolIds.FirstOrDefault(m => m.oldRolId == rol.RoleId);

                if (mappingRol == null) continue;

                var newOuRol = new OrganizationUnitRole
                {
                    TenantId = tenantId,
                    OrganizationUnitId = newOuId,
                    RoleId = mappingRol.newRolId
                };
                await _organizationUnitRoleRepository.InsertAsync(newOuRol);
            }
        }

        /// <summary>
        /// Each test is stamped with the new definition's tenant and id, which is why definitions
        /// are inserted before this runs.
        /// </summary>
        private async Task CopyTestsAsync(MappingDocDefinition documentMapping)
        {
            foreach (var test in documentMapping.Tests)
            {
                var newTest = new DocumentTestQuestionDefinition()
                {
                    TenantId = documentMapping.NewDocumentDefinition.TenantId,
                    Name = test.Name,
                    DocumentDefinitionId = documentMapping.NewDocumentDefinition.Id,
                    Intents = test.Intents,
                    Options = test.Options,
                    Order = test.Order,
                    Ponderation = test.Ponderation
                };

                await _testRepository.InsertAsync(newTest);
            }
        }

        /// <summary>
        /// Copies level and unit distribution rows, translating each target through the mappings.
        /// FirstOrDefault with ?. turns a missing mapping into null, and such rows are skipped
        /// instead of throwing.
        /// </summary>
        private async Task CopyDistributionsAsync(MappingDocDefinition documentMapping, IList<MappingLevelId> mappingLevelIds, IList<MappingOuId> mappingOuIds)
        {
            foreach (var distributionLevel in documentMapping.DistributionLevels)
            {
                var levelId = mappingLevelIds.FirstOrDefault(l => l.oldLevelId == distributionLevel.LevelId)?.newLevelId;

                if (levelId == null)
                {
                    continue;
                }

                var newDistributionLevels = new DocumentDistributionLevel()
                {
                    TenantId = documentMapping.NewDocumentDefinition.TenantId,
                    DocumentDefinitionId = documentMapping.NewDocumentDefinition.Id,
                    LevelId = levelId.Value
                };

                await _distributionLevelRepository.InsertAsync(newDistributionLevels);
            }

            foreach (var distributionOu in documentMapping.DistributionOus)
            {
                var ouId = mappingOuIds.FirstOrDefault(o => o.oldOuId == distributionOu.OuId)?.newOuId;

                if (ouId == null)
                {
                    continue;
                }

                var newDistributionOus = new DocumentDistributionOu()
                {
                    TenantId = documentMapping.NewDocumentDefinition.TenantId,
                    DocumentDefinitionId = documentMapping.NewDocumentDefinition.Id,
                    OuId = ouId.Value
                };

                await _distributionOuRepository.InsertAsync(newDistributionOus);
            }
        }

        #region Operations

        /// <summary>
        /// Reads the tenant by id and maps it to the edit DTO.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Tenants_Edit)]
        public async Task<TenantEditDto> GetTenantForEdit(EntityDto input)
        {
            return ObjectMapper.Map<TenantEditDto>(await TenantManager.GetByIdAsync(input.Id));
        }

        /// <summary>
        /// Overwrites name, tenancy name, active flag, services, trial flag and connection string
        /// from the input. The subscription end date changes only when one is sent, so it cannot be
        /// cleared here.
        /// </summary>
        [AbpAuthorize(AppPermissions.Pages_Tenants_Edit)]
        public async Task UpdateTenant(TenantEditDto input)
        {
            var tenant = await TenantManager.GetByIdAsync(input.Id);
            tenant.Name = input.Name;
            tenant.TenancyName = input.TenancyName;
            tenant.IsActive = input.IsActive;

            // A null Services value becomes "Master", so every edited tenant ends up with a value.
            if (input.Services == null) tenant.Services = "Master";
            else tenant.Services = input.Services;

            if (input.SubscriptionEndDateUtc != null)
            {
                // ToUniversalTime converts by the value's Kind: a Local value is shifted to UTC, a
                // Utc value stays the same.
                tenant.SubscriptionEndDateUtc = input.SubscriptionEndDateUtc.Value.ToUniversalTime();
            }

            tenant.IsInTrialPeriod = input.IsInTrialPeriod;

            //Update connection string
            if (input.ConnectionString.IsNullOrWhiteSpace())
            {
                tenant.ConnectionString = null;
            }
            else
            {
                // The string is stored encrypted with SimpleStringCipher, and a blank input clears
                // it instead.
                tenant.ConnectionString = SimpleStringCipher.Instance.Encrypt(input.ConnectionString);
            }

            await TenantManager.UpdateAsync(tenant);
            // Saves inside the call, so the changes reach the database before it returns and not
            // only when the unit of work completes.
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        [AbpAuthorize(AppPermissions.Pages_Tenants_Delete)]
        public async Task DeleteTenant(EntityDto input)
        {
            // A null input throws a user-facing exception before any lookup.
            if(input == null)
            {
                throw new UserFriendlyException("Debe seleccionar un cliente");
            }
            // The connection string is cleared and saved before the delete, so the tenant keeps no
            // connection string afterwards.
            Tenant tenant = await TenantManager.GetByIdAsync(input.Id);
            tenant.ConnectionString = null;
            await TenantManager.UpdateAsync(tenant);

            await TenantManager.DeleteAsync(tenant);
        }

        #endregion

        #region Features

        [AbpAuthorize(AppPermissions.Pages_Tenants_ChangeFeatures)]
        public async Task<GetTenantFeaturesEditOutput> GetTenantFeaturesForEdit(EntityDto input)
        {
            // Only features whose scope includes Tenant are offered, sorted by display name after
            // mapping.
            IEnumerable<Feature> features = FeatureManager.GetAll().Where(f => f.Scope.HasFlag(FeatureScopes.Tenant));
            // This tenant's current values, returned as name and value pairs alongside the feature
            // list.
            IReadOnlyList<NameValue> featureValues = await TenantManager.GetFeatureValuesAsync(input.Id);

            return new GetTenantFeaturesEditOutput
            {
                Features = ObjectMapper.Map<List<FlatFeatureDto>>(features).OrderBy(f => f.DisplayName).ToList(),
                FeatureValues = featureValues.Select(fv => new NameValueDto(fv)).ToList()
            };
        }

        [AbpAuthorize(AppPermissions.Pages_Tenants_ChangeFeatures)]
        public async Task UpdateTenantFeatures(UpdateTenantFeaturesInput input)
        {
            // Converts each DTO to a NameValue and sets them all for the tenant in one call.
            await TenantManager.SetFeatureValuesAsync(input.Id, input.FeatureValues.Select(fv => new NameValue(fv.Name, fv.Value)).ToArray());
        }

        [AbpAuthorize(AppPermissions.Pages_Tenants_ChangeFeatures)]
        public async Task ResetTenantSpecificFeatures(EntityDto input)
        {
            // Clears the feature values stored for this tenant itself.
            await TenantManager.ResetAllFeaturesAsync(input.Id);
        }

        #endregion

        #region H.Locked Admin

        /// <summary>
        /// Needs only the class-level permission. Switching the current unit of work to the target
        /// tenant lets GetAdminAsync find that tenant's admin. The unlock is saved when the call's
        /// unit of work completes, and a tenant without an admin is left as is.
        /// </summary>
        public async Task UnlockTenantAdmin(EntityDto input)
        {
            using (_unitOfWorkManager.Current.SetTenantId(input.Id))
            {
                User adminUser = await UserManager.GetAdminAsync();
                if (adminUser != null)
                {
                    adminUser.Unlock();
                }
            }
        }

        #endregion
    }
}
