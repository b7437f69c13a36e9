/*
 * Exposes the HTTP endpoints for building workflow definitions and for working jobs through them.
 * The definition endpoints create, update and delete definitions, the organization units attached
 * to them, their steps, the choices leaving each step and the targets of each choice. Deletes walk
 * from children to parents. The job endpoints read inboxes, decide which steps a job may move to,
 * take, assign, prioritise, forward, send back or postpone jobs, and export an instance with its
 * jobs as one merged PDF. Most methods run inside a unit of work switched to the session tenant.
 * Many queries go straight to the EF Core context instead of the repositories.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using Peltafen.Compliance.Organizations.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peltafen.Compliance.Dto;
using Abp;
using System.Linq;
using Abp.Timing;
using Microsoft.Extensions.Configuration;
using Abp.Authorization;
using Abp.Authorization.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using System;
using Abp.Json;
using Peltafen.Compliance.Workflows.Inbox;
using Peltafen.Compliance.Core.Shared;
using Peltafen.Compliance.Extensions;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Pyc.Core;
using Abp.Organizations;
using Abp.AutoMapper;
using Abp.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Notifications;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Abp.Linq.Extensions;
using Abp.Runtime.Session;
using Abp.UI;
using Peltafen.Compliance.Organizations;
using Peltafen.Compliance.Authorization.Roles;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// Application service for the tenant side only. Every action carries an HTTP verb attribute,
    /// and most editing actions require the WorkflowsModule.Manage permission.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class WorkflowApplicationService : ComplianceAppServiceBase, IWorkflowApplicationService
    {
        private readonly IRepository<OrganizationUnit, long> _organizationUnitRepository;
        private readonly IRepository<UserOrganizationUnit, long> _userOrganizationUnitRepository;
        private readonly IRepository<OrganizationUnitDetails, long> _organizationUnitDetailsRepository;
        private readonly IRepository<WorkflowDefinition, string> _workflowDefinitionRepository;
        private readonly IRepository<WorkflowDefinitionOU, string> _workflowDefinitionOURepository;
        private readonly IRepository<Step, string> _stepRepository;
        private readonly IRepository<Choice, string> _choiceRepository;
        private readonly IRepository<ChoiceTarget, string> _choiceTargetRepository;
        private readonly IRepository<Job, long> _jobRepository;
        private readonly WorkflowService _workflowService;
        /// <summary>
        /// Concrete instance repository, used wherever a query needs GetAllIncluding on workflow
        /// instances, for example to load their Attachments or Jobs.
        /// </summary>
        private readonly WorkflowInstanceRepository _workflowInstanceRepository;
        /// <summary>
        /// Gives direct access to the EF Core context. It is used for Set&lt;T&gt;() queries that
        /// project straight into DTOs and for the SQL table functions called in GetInbox.
        /// </summary>
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;
        private readonly UserManager _userManager;
        /// <summary>
        /// Holds the merged PDF bytes under the FileDto token so a later request can fetch the
        /// file.
        /// </summary>
        private readonly ITempFileCacheManager _tempFileCacheManager;
        private readonly IWebHostEnvironment _hostingEnvironment;

        /// <summary>
        /// Every dependency arrives through constructor injection, and each is stored unchanged in
        /// the matching readonly field.
        /// </summary>
        public WorkflowApplicationService(
             IWebHostEnvironment hostingEnvironment,
             ITempFileCacheManager tempFileCacheManager,
             IDbContextProvider<ComplianceDbContext> dbContextProvider,
             UserManager userManager,
             IRepository<OrganizationUnit, long> organizationUnitRepository,
            IRepository<UserOrganizationUnit, long> userOrganizationUnitRepository,
            IRepository<OrganizationUnitDetails, long> organizationUnitDetailsRepository,
            IRepository<WorkflowDefinition, string> workflowDefinitionRepository,
            IRepository<WorkflowDefinitionOU, string> workflowDefinitionOURepository,
            IRepository<Step, string> stepRepository,
            IRepository<Choice, string> choiceRepository,
            IRepository<ChoiceTarget, string> choiceTargetRepository,
            IRepository<Job, long> jobRepository,
            WorkflowService workflowService,
            WorkflowInstanceRepository workflowInstanceRepository
            )
        {
            this._dbContextProvider = dbContextProvider;
            _userManager = userManager;
            _organizationUnitRepository = organizationUnitRepository;
            _userOrganizationUnitRepository = userOrganizationUnitRepository;
            _organizationUnitDetailsRepository = organizationUnitDetailsRepository;
            _workflowDefinitionRepository = workflowDefinitionRepository;
            _workflowDefinitionOURepository = workflowDefinitionOURepository;
            _stepRepository = stepRepository;
            _choiceRepository = choiceRepository;
            _choiceTargetRepository = choiceTargetRepository;
            _jobRepository = jobRepository;
            _workflowService = workflowService;
            _workflowInstanceRepository = workflowInstanceRepository;
            _tempFileCacheManager = tempFileCacheManager;
            _hostingEnvironment = hostingEnvironment;
        }
        /// <summary>
        /// Inserts or updates one step of a definition and returns it as read back from the
        /// reloaded definition graph.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<StepInfo> CreateOrUpdateStep(StepEditInput input)
        {
            // GetAsync loads the definition before the tenant switch. An unknown
            // WorkflowDefinitionId fails here, before anything is written.
            var wflow = await _workflowDefinitionRepository.GetAsync(input.WorkflowDefinitionId);
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {

                // Steps can no longer be edited once a definition reaches Finalized. The localized
                // message is raised as a plain Exception.
                if (wflow.Status == WorkflowDefinitionStatus.Finalized)
                    throw new Exception(L("Workflow_Status_AlreadyFinalized"));
                // An existing step is matched on all three keys: organization unit, definition and
                // step Id. The same step Id under another organization unit counts as a new step
                // and goes to the insert branch.
                var step = await _stepRepository.FirstOrDefaultAsync(c => c.OrganizationUnitId == input.OrganizationUnitId &&
                                                                   c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                   c.Id == input.Id);


                if (step is not null)
                {
                    input.MapTo(step);
                    await _stepRepository.UpdateAsync(step);
                }
                else
                {
                    // For a new step, the Id comes from the mapped input. It has to be set by the
                    // mapping, because the definition records it as InitialStepId before the step
                    // is inserted.
                    step = input.MapTo<Step>();
                    // The first step ever added to a definition, when no initial step is recorded
                    // yet, becomes its initial step. Later inserts leave InitialStepId alone. For
                    // example, adding steps A and then B makes A initial.
                    if (wflow.InitialStepId == null)
                    {
                        step.IsInitialStep = true;
                        wflow.InitialStepId = step.Id;
                        await _workflowDefinitionRepository.UpdateAsync(wflow);
                    }

                    await _stepRepository.InsertAsync(step);
                }
                // Reloads the definition with all four child collections so the returned StepInfo
                // reflects what is tracked after the insert or update. The step is looked up by Id
                // only inside this graph.
                wflow = await _workflowDefinitionRepository.GetAllIncluding(
                    c => c.Steps,
                    c => c.Choices,
                    c => c.WorkflowDefinitionOUs,
                    c => c.ChoiceTargets).FirstOrDefaultAsync(c => c.Id == input.WorkflowDefinitionId);

                return wflow.Steps.FirstOrDefault(c => c.Id == step.Id).MapTo<StepInfo>();
            }
        }

        /// <summary>
        /// Upserts a choice on a step, then upserts each of its targets. It returns the choice with
        /// the target list as it stands in memory.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<ChoiceInfo> AddChoice(ChoiceEditInput input)
        {
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // GetAsync on the step is needed for the insert branch, where the new choice is
                // added to step.Choices. It also fails early when StepId is unknown.
                var step = await _stepRepository.GetAsync(input.StepId);
                // Targets are eagerly loaded so the loop below can find existing targets in
                // choice.Targets without another query.
                var choice = await _choiceRepository.GetAllIncluding(c => c.Targets).FirstOrDefaultAsync(c => c.OriginId == input.StepId &&
                                                                    c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                    c.Id == input.Id);
                if (choice is not null)
                {
                    input.MapTo(choice);
                    choice = await _choiceRepository.UpdateAsync(choice);
                }
                else
                {
                    choice = input.MapTo<Choice>();
                    // The new choice is attached through the step's collection and also inserted
                    // through the repository, so it is tracked once with its parent step set.
                    step.Choices.Add(choice);
                    choice = await _choiceRepository.InsertAsync(choice);
                }
                foreach (var trgtInput in input.Targets)
                {
                    ChoiceTarget target = null;
                    // A target input with a null Id is always treated as new. A non-null Id is
                    // updated only when the organization unit, choice, definition and Id all match
                    // a loaded target. Otherwise it is inserted as another new target.
                    if (trgtInput.Id is not null)
                        target = choice.Targets.FirstOrDefault(c => c.WorkflowDefinitionOUId == trgtInput.WorkflowDefinitionOUId &&
                                                                    c.ChoiceId == input.Id &&
                                                                    c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                    c.Id == trgtInput.Id);
                    if (target is not null)
                    {
                        trgtInput.MapTo(target);
                        await _choiceTargetRepository.UpdateAsync(target);
                    }
                    else
                    {
                        // New targets are added to choice.Targets as well as inserted, so the
                        // mapped ChoiceInfo returned below already lists them.
                        target = trgtInput.MapTo<ChoiceTarget>();
                        choice.Targets.Add(target);
                        target = await _choiceTargetRepository.InsertAsync(target);
                    }
                }
                return choice.MapTo<ChoiceInfo>();
            }
        }

        /// <summary>
        /// Edits a choice and its existing targets in place. It never inserts or deletes anything
        /// and calls no repository update. The changes are written only through the tracked
        /// entities when the surrounding unit of work saves.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task ModifyChoice(ChoiceEditInput input)
        {

            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var choice = await _choiceRepository.GetAllIncluding(c => c.Targets).FirstOrDefaultAsync(c => c.OriginId == input.StepId &&
                                                                    c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                    c.Id == input.Id);
                if (choice is not null)
                {
                    input.MapTo(choice);

                }
                // Targets whose Id is null, or that match no loaded target, are skipped. Only
                // targets found under this choice are changed.
                foreach (var trgtInput in input.Targets)
                {
                    ChoiceTarget target = null;
                    if (trgtInput.Id is not null)
                        target = choice.Targets.FirstOrDefault(c => c.WorkflowDefinitionOUId == trgtInput.WorkflowDefinitionOUId &&
                                                                          c.ChoiceId == input.Id &&
                                                                          c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                          c.Id == trgtInput.Id);
                    if (target is not null)
                    {
                        trgtInput.MapTo(target);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one choice by Id, removing its targets first so no target is left pointing at a
        /// deleted choice.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task DeleteChoice(EntityDto<string> input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var choice = await _choiceRepository.GetAllIncluding(c => c.Targets)
                                                    .FirstOrDefaultAsync(c => c.Id == input.Id);
                // ToList takes a snapshot before the loop, so deleting targets while iterating
                // does not change the collection being enumerated.
                foreach (var choiceTarget in choice.Targets.ToList())
                {
                    await _choiceTargetRepository.DeleteAsync(choiceTarget);
                }
                await _choiceRepository.DeleteAsync(choice);
            }
        }

        /// <summary>
        /// Deletes a single choice target. GetAsync fails when the Id does not exist.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task DeleteChoiceTarget(EntityDto<string> input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var choiceTarget = await _choiceTargetRepository.GetAsync(input.Id);
                await _choiceTargetRepository.DeleteAsync(choiceTarget);
            }
        }

        /// <summary>
        /// Removes an organization unit from a definition along with everything that depends on it.
        /// First go the choice targets that point at it, then each step it owns together with that
        /// step's choices and their targets, and finally the unit itself.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task DeleteOrganizationUnit(EntityDto<string> input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var ounit = await _workflowDefinitionOURepository.GetAllIncluding(c => c.Steps, c => c.ChoiceTargets).FirstOrDefaultAsync(c => c.Id == input.Id);

                // Targets that route into this unit are deleted before its steps. Choices
                // elsewhere in the definition may still exist, but they no longer list this unit
                // as a target.
                foreach (var item in ounit.ChoiceTargets.ToList())
                {
                    await _choiceTargetRepository.DeleteAsync(item);
                }

                foreach (var item in ounit.Steps.ToList())
                {
                    // Each step is reloaded with Choices and their Targets through
                    // Include/ThenInclude, because the unit's Steps collection was loaded without
                    // those nested levels.
                    var step = await _stepRepository.GetAll()
                                                 .Include(c => c.Choices)
                                                 .ThenInclude(c => c.Targets)
                                                 .FirstOrDefaultAsync(c => c.Id == item.Id);

                    foreach (var choice in step.Choices)
                    {
                        foreach (var target in choice.Targets)
                        {
                            await _choiceTargetRepository.DeleteAsync(target);
                        }
                        await _choiceRepository.DeleteAsync(choice);
                    }
                    await _stepRepository.DeleteAsync(step.Id);
                }
                await _workflowDefinitionOURepository.DeleteAsync(ounit.Id);

            }
        }

        /// <summary>
        /// Deletes a step after deleting, for each of its choices, the choice's targets and then
        /// the choice. This is the same cascade DeleteOrganizationUnit applies to each of its
        /// steps.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task DeleteStep(EntityDto<string> input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var step = await _stepRepository.GetAll()
                                                 .Include(c => c.Choices)
                                                 .ThenInclude(c => c.Targets)
                                                 .FirstOrDefaultAsync(c => c.Id == input.Id);

                foreach (var choice in step.Choices)
                {
                    foreach (var target in choice.Targets)
                    {
                        await _choiceTargetRepository.DeleteAsync(target);
                    }
                    await _choiceRepository.DeleteAsync(choice);
                }
                await _stepRepository.DeleteAsync(step.Id);
            }
        }

        /// <summary>
        /// Upserts a definition by Id and returns it as a DTO. On insert, the entity returned by
        /// InsertAsync is mapped.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<WorkflowDefinitionDto> CreateOrUpdateWorkflow(WorkflowDefinitionEditInput input)
        {
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var wflow = await _workflowDefinitionRepository.FirstOrDefaultAsync(c => c.Id == input.Id);
                if (wflow is not null)
                {
                    input.MapTo(wflow);
                    await _workflowDefinitionRepository.UpdateAsync(wflow);
                }
                else
                {
                    wflow = input.MapTo<WorkflowDefinition>();
                    wflow = await _workflowDefinitionRepository.InsertAsync(wflow);
                }

                return wflow.MapTo<WorkflowDefinitionDto>();
            }
        }

        /// <summary>
        /// Attaches an organization unit to a definition when no link with input.Id exists yet. An
        /// existing link is returned as it is, without applying the input.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<WorkflowDefinitionOUDto> AddOrganizationUnit(WorkflowDefinitionOUEditInput input)
        {
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var wdou = await _workflowDefinitionOURepository.FirstOrDefaultAsync(c => c.Id == input.Id);
                if (wdou is null)
                {
                    wdou = input.MapTo<WorkflowDefinitionOU>();
                    wdou = await _workflowDefinitionOURepository.InsertAsync(wdou);
                }


                // After any call, new link or not, the definition is loaded and handed to
                // WorkflowService.CalcRelevanceOfWorkflowOrgUnits so it can recompute its
                // organization unit data.
                var wflow = await _workflowDefinitionRepository.GetAsync(input.WorkflowDefinitionId);
                await _workflowService.CalcRelevanceOfWorkflowOrgUnits(wflow);

                return wdou.MapTo<WorkflowDefinitionOUDto>();
            }
        }

        /// <summary>
        /// Lists the organization units not yet linked to the given definition.
        /// </summary>
        [HttpGet]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<OrganizationUnitDto[]> GetAvailableOrganizationUnits(string id)
        {
            List<OrganizationUnitDto> result = new List<OrganizationUnitDto>();

            // Loading the definition makes an unknown id fail before the list is built, even
            // though the loaded entity is not read afterwards.
            var wflow = await _workflowDefinitionRepository.GetAsync(id);
            // Collects the OrganizationUnitIds already linked to the definition. The Contains
            // below excludes them. For example, if units 3 and 7 are linked, only the other units
            // come back.
            var existingOUs = await _workflowDefinitionOURepository.GetAll()
                .Where(c => c.WorkflowDefinitionId == id)
                .Select(c => c.OrganizationUnitId)
                .ToListAsync();

            var query = _organizationUnitRepository.GetAll()
                .Include(c => c.Children)
                .Where(c => !existingOUs.Contains(c.Id));

            var ous = await query.ToListAsync();
            result = ous.MapTo<OrganizationUnitDto[]>().ToList();

            return result.ToArray();
        }

        /// <summary>
        /// Returns every definition with its steps, choices and targets. TotalCount is counted over
        /// the same unfiltered query, so it always equals the number of items returned.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<Abp.Application.Services.Dto.PagedResultDto<WorkflowDefinitionDto>> GetWorkflowsForUIList(WorkflowDefinitionListInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var query = _workflowDefinitionRepository.GetAllIncluding(c => c.Steps, c => c.Choices, c => c.ChoiceTargets);
                var totalCount = await query.CountAsync();
                var wflows = await query.ToListAsync();

                return new PagedResultDto<WorkflowDefinitionDto>()
                {
                    TotalCount = totalCount,
                    Items = wflows.MapTo<WorkflowDefinitionDto[]>()
                };
            }
        }

        /// <summary>
        /// Loads one definition with its organization units, steps and choice targets for the
        /// editor. An unknown id reaches MapTo as null.
        /// </summary>
        [HttpGet]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<WorkflowDefinitionInfo> GetWorkflowForEdit(string id)
        {
            return (await _workflowDefinitionRepository
                                            .GetAllIncluding(c => c.WorkflowDefinitionOUs,
                                                             c => c.Steps,
                                                             c => c.ChoiceTargets)
                                            .FirstOrDefaultAsync(c => c.Id == id)).MapTo<WorkflowDefinitionInfo>();

        }

        /// <summary>
        /// Returns a step with its Choices collection loaded. Nested targets are not included.
        /// </summary>
        [HttpGet]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task<StepDto> GetStepForEdit(string id)
        {
            var step = await _stepRepository.GetAllIncluding(c => c.Choices)
                                .FirstOrDefaultAsync(c => c.Id == id);
            return step.MapTo<StepDto>();
        }

        /// <summary>
        /// Searches finalized definitions only. An empty or null filter returns all of them.
        /// Otherwise Code or Description must contain the filter, compared in upper case so the
        /// match ignores letter case. For example, the filter "ab" matches the code "XABY".
        /// </summary>
        [HttpGet]
        public async Task<WorkflowDefinitionDto[]> QueryApprovedWorkflows(string filter = null)
        {

            List<WorkflowDefinition> existingWorkflows;

            existingWorkflows = await _workflowDefinitionRepository.GetAllIncluding(c => c.WorkflowDefinitionOUs)
               .Where(c => c.Status == WorkflowDefinitionStatus.Finalized)
               .Where(c => string.IsNullOrEmpty(filter) ||
                           c.Code.ToUpper().Contains(filter.ToUpper()) ||
                           c.Description.ToUpper().Contains(filter.ToUpper()))
               .ToListAsync();

            return existingWorkflows.MapTo<WorkflowDefinitionDto[]>();
        }

        /// <summary>
        /// Points a definition's InitialStepId at the step that matches the definition,
        /// organization unit and step Id. When no such step exists, the definition is saved with
        /// its initial step unchanged.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task SetInitialStep(SetInitialStepEditInput input)
        {
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var wflow = await _workflowDefinitionRepository
                                .FirstOrDefaultAsync(c => c.Id == input.WorkflowDefinitionId);
                var step = await _stepRepository.FirstOrDefaultAsync(c => c.WorkflowDefinitionId == input.WorkflowDefinitionId &&
                                                                        c.OrganizationUnitId == input.OrganizationUnitId &&
                                                                        c.Id == input.Id);

                if (step is not null)
                {
                    wflow.InitialStepId = step.Id;
                }

                await _workflowDefinitionRepository.UpdateAsync(wflow);
            }
        }

        /// <summary>
        /// Sets the definition status to whatever the input carries. Finalized is the value that
        /// locks step editing in CreateOrUpdateStep and makes the definition visible to
        /// QueryApprovedWorkflows.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task ApproveWorkflow(WorkflowDefinitionApprovalEditInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                var wflow = await _workflowDefinitionRepository.GetAsync(input.Id);
                wflow.Status = input.Status;
                await _workflowDefinitionRepository.UpdateAsync(wflow);
            }
        }

        /// <summary>
        /// Loads an instance and its jobs in their own unit of work and hands them to
        /// ConvertWorkflowToPdfForUserJobAsync.
        /// </summary>
        [HttpGet]
        public async Task<WorkflowFileDto> GetWorkflowFile(string id)
        {
            var tenantId = AbpSession.GetTenantId();
            // A new unit of work is begun and switched to the session tenant. Both queries also
            // filter on TenantId explicitly.
            using (var unitOfWork = UnitOfWorkManager.Begin())
            {
                using (UnitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                    var instance = await dbContext.Set<WorkflowInstance>()
                                                  .Where(c => c.Id == id &&
                                                              c.TenantId == tenantId)
                                                  .FirstOrDefaultAsync();

                    // Jobs belong to the instance through WorkflowInstanceID and are sorted by
                    // CreationTime, so the export lists them in the order they were created.
                    var jobs = await this._dbContextProvider.GetDbContextAsync().Result.Set<Job>()
                                     .Where(c => instance.Id == c.WorkflowInstanceID &&
                                                 c.TenantId == tenantId)
                                     .OrderBy(c => c.CreationTime)
                                     .ToListAsync();

                    // The unit of work is completed before the conversion runs. The conversion
                    // only receives the instance and jobs that were already loaded.
                    unitOfWork.Complete();
                    return await this.ConvertWorkflowToPdfForUserJobAsync(instance, jobs);
                }
            }

        }

        /// <summary>
        /// Builds a single PDF for an instance. The instance page comes first, then each job's page
        /// followed by that job's attachment sections, then the instance's attachment sections. The
        /// merged bytes are cached under the file token and also returned inline.
        /// </summary>
        [HttpGet]
        public async Task<FileDto> GetWorkflowFileAsPdf(string id)
        {
            var tenantId = AbpSession.GetTenantId();

            using (UnitOfWorkManager.Current.SetTenantId(tenantId))
            {
                // Attachments are included because the instance is passed to
                // ReportAttachmentsSections after the job loop.
                var instance = await _workflowInstanceRepository.GetAllIncluding(c => c.Attachments).FirstOrDefaultAsync(c => c.Id == id && c.TenantId == tenantId);
                var instanceDto = instance.MapTo<WorkflowInstanceDto>();

                var jobs = await _dbContextProvider.GetDbContextAsync().Result.Set<Job>().Where(c => instance.Id == c.WorkflowInstanceID &&
                                                                              c.TenantId == tenantId)
                                                                              .OrderBy(c => c.CreationTime)
                                                                              .ToListAsync();

                // Each page is produced by exporting the DTO or job, serialising it to XML, taking
                // its bytes and converting them with HtmlToPdfExportOptions.
                var instanceExport = instanceDto.Export().ToXml().ToBytes();


                // A single ProcessingContext is shared by every conversion in this export.
                var processingContext = new ProcessingContext();

                var instancePdf = new HtmlToPdfExportOptions().ConvertHtmlToPdf(instanceExport, processingContext);
                var inputPdfs = new List<byte[]>() { instancePdf };

                // Jobs are taken in CreationTime order. After each job's own PDF is appended, the
                // list is passed to ReportAttachmentsSections together with that job.
                foreach (var job in jobs)
                {
                    var jobExport = job.Export().ToXml().ToBytes();
                    byte[] pdf = new HtmlToPdfExportOptions().ConvertHtmlToPdf(jobExport, processingContext);
                    inputPdfs.Add(pdf);
                    FilesExport.ReportAttachmentsSections(inputPdfs, job);
                }
                FilesExport.ReportAttachmentsSections(inputPdfs, instance);

                // MergePdf receives the parts in list order. The file name comes from the
                // instance's WorkflowCode, so a code of "WF1" yields "WF1.pdf".
                byte[] output = FilesExport.MergePdf(inputPdfs.ToArray());
                var file = new FileDto($"{instance.WorkflowCode}.pdf", "application/pdf") { FileContent = output };
                _tempFileCacheManager.SetFile(file.FileToken, output);

                return file;

            }

        }

        /// <summary>
        /// Deletes a definition after deleting, one by one, every linked organization unit, step,
        /// choice and choice target that was loaded with it.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("WorkflowsModule.Manage")]
        public async Task DeleteWorkflowDefinition(EntityDto<string> input)
        {
            var tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {

                // All four collections are eager-loaded in one query so each loop below can delete
                // the loaded rows by entity or Id.
                var wflow = await _workflowDefinitionRepository
                    .GetAllIncluding(c=>c.WorkflowDefinitionOUs,
                                     c=>c.Steps,
                                     c=>c.Choices,
                                     c=>c.ChoiceTargets)
                    .FirstOrDefaultAsync(c => c.Id == input.Id);

                foreach (var ou in wflow.WorkflowDefinitionOUs)
                {
                    await _workflowDefinitionOURepository.DeleteAsync(ou);
                }

                foreach (var step in wflow.Steps)
                {
                    await _stepRepository.DeleteAsync(step.Id);
                }

                foreach (var choice in wflow.Choices)
                {
                    await _choiceRepository.DeleteAsync(choice.Id);
                }

                foreach (var ct in wflow.ChoiceTargets)
                {
                    await _choiceTargetRepository.DeleteAsync(ct.Id);
                }

                await _workflowDefinitionRepository.DeleteAsync(wflow.Id);
            }
        }

        /// <summary>
        /// Returns the step definition a job currently sits on. The step is found inside the job's
        /// definition by matching both the job's OrganizationUnitId and its StepId.
        /// </summary>
        [HttpGet]
        public async Task<StepInfo> GetJobStepInfo(long jobId)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                Job job = await _jobRepository.FirstOrDefaultAsync(c => c.Id == jobId);
                var wflow = await _workflowDefinitionRepository.GetAllIncluding(
                                        c => c.Steps,
                                        c => c.Choices,
                                        c => c.WorkflowDefinitionOUs,
                                        c => c.ChoiceTargets).FirstOrDefaultAsync(c => c.Id == job.WorkflowDefinitionId);
                var currentStepDefinition = wflow.Steps.FirstOrDefault(c => c.OrganizationUnitId == job.OrganizationUnitId && c.Id == job.StepId);
                return currentStepDefinition.MapTo<StepInfo>();
            }
        }

        /// <summary>
        /// Lists finalized jobs of one organization unit that were received on or after a cutoff
        /// date, highest priority first and then newest. The rows are projected straight into inbox
        /// DTOs.
        /// </summary>
        [HttpPost]
        public async Task<InboxViewDto[]> GetClosedJobs(ClosedJobListInput input)
        {
            using (var unitOfWork = UnitOfWorkManager.Begin())
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var ou = await _organizationUnitRepository.GetAll().FirstOrDefaultAsync(c => c.Id == input.OrganizationUnitId);
                // The cutoff is today's date at midnight minus CountDaysBeforeDate days. With a
                // value of 7, a job received at midnight seven days ago is still listed. With 0,
                // only jobs received since today's midnight are listed.
                var treatedUntil = Clock.Now.Date.AddDays(-input.CountDaysBeforeDate);
                IQueryable<InboxViewDto> query = dbContext.Set<Job>()
                            .Where(c => c.Status == JobStatus.Finalized &&
                                        c.ReceptionDate >= treatedUntil &&
                                        c.OrganizationUnitId == input.OrganizationUnitId &&
                                        c.TenantId == AbpSession.GetTenantId())
                            .Select(x => new InboxViewDto
                            {
                                JobId = x.Id,
                                OrganizationUnitId = x.OrganizationUnitId,
                                OrganizationUnitName = ou.DisplayName,
                                TenantWorkflowInstanceId = x.WorkflowInstanceID,
                                Priority = x.Priority,
                                CreationTime = x.CreationTime,
                                WorkflowInstanceReference = x.WorkflowInstance.WorkflowCode,
                                WorkflowInstanceCode = x.WorkflowInstance.WorkflowCode,
                                WorkflowInstanceDescription = x.WorkflowInstance.Description,
                                StepCode = x.Step.Code,
                                StepDescription = x.Step.Description,
                                Status = x.Status,
                                ReceivedDate = x.ReceptionDate,
                                FinalizedDate = x.CompletedAt,
                                FromOrganizationUnitId = x.FromOrganizationUnitId,
                                FromOrganizationUnitName = x.FromOrganizationUnitName,
                                FromStepDescription = x.FromStepDescription,
                                Description = x.Description,
                                TraversedPath = x.WorkflowInstance.TraversedPath
                            })
                           .OrderByDescending(c => c.Priority)
                           .ThenByDescending(c => c.CreationTime);
                var inboxViewDtoList = await query.ToListAsync();
                unitOfWork.Complete();
                return inboxViewDtoList.ToArray();
            }
        }

        /// <summary>
        /// Works out which steps a job may move to next. It also moves a job that is still in the
        /// received state to open when its organization unit has details.
        /// </summary>
        [HttpGet]
        public async Task<JobNavigation> GetJobNavigation(long jobId)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                Job job = await _jobRepository.FirstOrDefaultAsync(c => c.Id == jobId);
                var ou = await this._organizationUnitRepository.GetAll().FirstOrDefaultAsync(c => c.Id == job.OrganizationUnitId);
                // A Received job is switched from Received to Open through the status Remove/Add
                // helpers, but only when OrganizationUnitDetails exist for its unit. The job is
                // saved in either case.
                if (job.Status.HasFlag(JobStatus.Received))
                {
                    var details = await _organizationUnitDetailsRepository.GetAll().FirstOrDefaultAsync(c => c.OrganizationUnitId == ou.Id);
                    if (details is not null)
                    {
                        job.Status = job.Status.Remove(JobStatus.Received).Add(JobStatus.Open);
                    }
                    await _jobRepository.UpdateAsync(job);
                }
                var wflow = await _workflowDefinitionRepository.GetAllIncluding(
                                        c => c.Steps,
                                        c => c.Choices,
                                        c => c.WorkflowDefinitionOUs,
                                        c => c.ChoiceTargets).FirstOrDefaultAsync(c => c.Id == job.WorkflowDefinitionId);
                var currentStepDefinition = wflow.Steps.FirstOrDefault(c => c.OrganizationUnitId == job.OrganizationUnitId && c.Id == job.StepId);
                // The current step's choices are mapped to ChoiceInfo. The loop below reads their
                // Targets, so the available targets are exactly those carried on the mapped
                // choices.
                List<ChoiceInfo> choices = currentStepDefinition.Choices.MapTo<List<ChoiceInfo>>();

                var instance = await _workflowInstanceRepository.GetAllIncluding(c => c.Jobs).FirstOrDefaultAsync(c => c.Id == job.WorkflowInstanceID);

                List<Step> targetSteps = new List<Step>();

                foreach (var choice in choices)
                {
                    foreach (var ct in choice.Targets)
                    {
                        // A target that names a WorkflowDefinitionOUId resolves to the step of the
                        // definition matching that value and the target StepId. Such a target is
                        // always added.
                        if (ct.WorkflowDefinitionOUId.HasValue)
                        {
                            var targetStepDefinition = wflow.Steps.FirstOrDefault(c => c.OrganizationUnitId == ct.WorkflowDefinitionOUId && c.Id == ct.StepId);
                            targetSteps.Add(targetStepDefinition);
                        }
                        else
                        {
                            // A target that names a job organization unit instead looks up the
                            // instance's first job at that unit and step. It is offered only when
                            // that job is Finalized and another job at the same unit and step is
                            // still Open, Received or Postponed.
                            var targetJob = instance.Jobs.FirstOrDefault(c => c.OrganizationUnitId == ct.JobOrganizationUnitId && c.StepId == ct.StepId);
                            if (targetJob?.Status == JobStatus.Finalized)
                            {
                                var supposedCurrentJob = instance.Jobs.Where(c => c.OrganizationUnitId == ct.JobOrganizationUnitId &&
                                                                                  c.StepId == ct.StepId &&
                                                                                  (c.Status == JobStatus.Open || c.Status == JobStatus.Received || c.Status == JobStatus.Postponed))
                                                                     .FirstOrDefault();
                                if (supposedCurrentJob is not null)
                                {
                                    var targetStepDefinition = wflow.Steps.FirstOrDefault(c => c.OrganizationUnitId == ct.JobOrganizationUnitId && c.Id == ct.StepId);
                                    targetSteps.Add(targetStepDefinition);
                                }
                            }
                        }
                    }
                }
                // Returns the current step together with the list of reachable steps, both mapped
                // to StepInfo.
                var jobNav = new JobNavigation()
                {
                    JobStepDefinition = currentStepDefinition.MapTo<StepInfo>(),
                    TargetSteps = targetSteps.MapTo<List<StepInfo>>()
                };
                return jobNav;
            }
        }

        /// <summary>
        /// Moves a job from Open to Taken. When the caller is not already the assignee, the caller
        /// must both hold the tenant Leader role and be a leader of the job's organization unit.
        /// Otherwise a localized Unauthorized error is thrown.
        /// </summary>
        [HttpPost]
        [AbpAuthorize]
        public async Task TryTakeJob(EntityDto<long> input)
        {
            var job = await _jobRepository.FirstOrDefaultAsync(c => c.Id == input.Id);
            if (AbpSession.UserId != null && job.AssignedTo != AbpSession.UserId)
            {
                var user = await _userManager.GetUserByIdAsync(AbpSession.UserId.Value);
                var ou = await _organizationUnitRepository.GetAll().FirstOrDefaultAsync(c => c.Id == job.OrganizationUnitId);
                if (!(await _userManager.IsInRoleAsync(user.Id, StaticRoleNames.Tenants.Leader)) ||
                     !(await _userManager.IsLeaderOfAsync(user.Id, ou.Id)))
                {
                    throw new UserFriendlyException(L("Unauthorized"));
                }
            }
            job.Status = job.Status.Remove(JobStatus.Open).Add(JobStatus.Taken);
            await _jobRepository.UpdateAsync(job);
        }

        /// <summary>
        /// Reassigns a job. This is allowed when the caller is the current assignee, or holds the
        /// Leader role and leads the job's organization unit. A job without a unit is checked
        /// against unit 0.
        /// </summary>
        [HttpPost]
        [AbpAuthorize]
        public async Task AssignJobToUser(JobUserAssignInput input)
        {
            var job = await _jobRepository.FirstOrDefaultAsync(c => c.Id == input.JobId);
            if (job.AssignedTo != AbpSession.GetUserId() &&
                !(await _userManager.IsInRoleAsync(AbpSession.GetUserId(), StaticRoleNames.Tenants.Leader) &&
                  await _userManager.IsLeaderOfAsync(AbpSession.GetUserId(), job.OrganizationUnitId ?? 0)))
            {
                throw new UserFriendlyException(L("Unauthorized"));
            }
            job.AssignedTo = input.UserId;
            job.AssignedToUserName = input.UserName;
            await this._jobRepository.UpdateAsync(job);
        }

        /// <summary>
        /// Sets a job's priority. The job is looked up by Id and the session tenant together.
        /// </summary>
        [HttpPost]
        public async Task SetPriority(JobSetPriorityInput input)
        {
            int tenantId = AbpSession.GetTenantId();
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var job = await _jobRepository.FirstOrDefaultAsync(c => c.Id == input.JobId && c.TenantId == tenantId);
                job.Priority = input.Priority;
                await this._jobRepository.UpdateAsync(job);
            }
        }

        /// <summary>
        /// Forward, Back and Pospone only pass the job Id, plus the chosen target or postpone date,
        /// to WorkflowService, which performs the transition.
        /// </summary>
        [HttpPost]
        public async Task Forward(ForwardWorkflow input)
        {
            await _workflowService.Forward(input.JobId, input.ChoiceTargetId);
        }

        [HttpPost]
        public async Task Back(BackStep input)
        {
            await _workflowService.Back(input.JobId);
        }

        [HttpPost]
        public async Task Pospone(PosponeJob input)
        {
            await _workflowService.Postpone(input.JobId, input.PostponedUntil);
        }

        /// <summary>
        /// Returns the distinct job statuses found in the leader inbox of one organization unit,
        /// for a filter dropdown. The statuses are computed over the same rows the leader inbox
        /// would show.
        /// </summary>
        [HttpGet]
        public async Task<List<NameValue>> GetAvailableEventTypesForFilteringLeaderInbox(long organizationUnitId)
        {
            var tenantId = AbpSession.GetTenantId();

            using (var unitOfWork = UnitOfWorkManager.Begin())
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var ou = await _organizationUnitRepository.GetAsync(organizationUnitId);
                // ouUsersIds stays an unexecuted query, so the Contains calls below are translated
                // into a subquery over the unit's members.
                var ouUsersIds = _userOrganizationUnitRepository
                                          .GetAll()
                                          .Where(c => c.OrganizationUnitId == organizationUnitId)
                                          .Select(x => x.UserId);

                var jobslist = await dbContext.Set<Job>()
                    .Where(c => c.OrganizationUnitId == ou.Id &&
                                c.TenantId == tenantId)
                    .WhereIf(!AbpSession.UserId.HasValue, c => false)
                    .WhereIf(AbpSession.UserId.HasValue, c => c.AssignedTo == AbpSession.UserId ||
                                         (c.Status.HasFlag(JobStatus.Escalated) && c.PostponedUntil < Clock.Now && ouUsersIds.Contains(c.AssignedTo.Value)) ||
                                         (!c.Status.HasFlag(JobStatus.Escalated) && ouUsersIds.Contains(c.AssignedTo.Value)))
                    .Select(x => new InboxViewDto
                    {
                        JobId = x.Id,
                        OrganizationUnitId = x.OrganizationUnitId,
                        OrganizationUnitName = ou.DisplayName,
                        TenantWorkflowInstanceId = x.WorkflowInstanceID,
                        Priority = x.Priority,
                        CreationTime = x.CreationTime,
                        WorkflowInstanceReference = x.WorkflowInstance.WorkflowCode,
                        StepCode = x.Step.Code,
                        StepDescription = x.Step.Description,
                        Status = x.Status,
                        ReceivedDate = x.ReceptionDate,
                        AssignedTo = x.AssignedTo,
                        PostponedUntil = x.PostponedUntil,
                        WorkflowInstanceCode = x.WorkflowInstance.WorkflowCode,
                        WorkflowInstanceDescription = x.WorkflowInstance.Description,
                        FromOrganizationUnitId = x.FromOrganizationUnitId,
                        FromOrganizationUnitName = x.FromOrganizationUnitName,
                        FromStepDescription = x.FromStepDescription,
                        Description = x.Description
                    })
                    .OrderByDescending(c => c.Priority)
                    .OrderByDescending(c => c.CreationTime)
                    .ToListAsync();

                unitOfWork.Complete();
                // Each row becomes a name/value pair. The name is the localized
                // Inbox_Status_<status> text with spaces and hyphens removed, so "On hold" would
                // become "Onhold". The value is the numeric status. GroupBy on the value keeps the
                // first pair per status, so three jobs with status 4 yield one entry "4".
                return jobslist.MapTo<List<InboxViewDto>>().Select(c => new NameValue()
                {
                    Name = L($"Inbox_Status_{c.Status}")
                                .Replace(" ", "")
                                .Replace("-", ""),
                    Value = (((int)c.Status)).ToString()
                }).GroupBy(c => c.Value).Select(c => c.First()).ToList();

            }
        }

        /// <summary>
        /// Same distinct status list for a user's own inbox, limited to jobs the user is assigned
        /// to or created. Names come from ToStatusText instead of localization.
        /// </summary>
        [HttpGet]
        public async Task<List<NameValue>> GetAvailableEventTypesForFilteringUserInbox(long organizationUnitId)
        {
            var tenantId = AbpSession.GetTenantId();
            // UserId.Value throws when there is no session user, so this endpoint needs a
            // logged-in caller.
            var userId = AbpSession.UserId.Value;

            using (var unitOfWork = UnitOfWorkManager.Begin())
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var ou = await _organizationUnitRepository.GetAsync(organizationUnitId);

                var jobslist = await dbContext.Set<Job>()
                    .Where(c => c.OrganizationUnitId == ou.Id &&
                                c.TenantId == tenantId)
                    .WhereIf(userId != default, c => c.AssignedTo == userId || c.CreationUserId == userId)
                    .Select(x => new InboxViewDto
                    {
                        JobId = x.Id,
                        OrganizationUnitId = x.OrganizationUnitId,
                        OrganizationUnitName = ou.DisplayName,
                        TenantWorkflowInstanceId = x.WorkflowInstanceID,
                        Priority = x.Priority,
                        CreationTime = x.CreationTime,
                        WorkflowInstanceReference = x.WorkflowInstance.WorkflowCode,
                        StepCode = x.Step.Code,
                        StepDescription = x.Step.Description,
                        Status = x.Status,
                        ReceivedDate = x.ReceptionDate,
                        AssignedTo = x.AssignedTo,
                        PostponedUntil = x.PostponedUntil,
                        WorkflowInstanceCode = x.WorkflowInstance.WorkflowCode,
                        WorkflowInstanceDescription = x.WorkflowInstance.Description,
                        FromOrganizationUnitId = x.FromOrganizationUnitId,
                        FromOrganizationUnitName = x.FromOrganizationUnitName,
                        FromStepDescription = x.FromStepDescription,
                        Description = x.Description
                    })
                    .OrderByDescending(c => c.Priority)
                    .OrderByDescending(c => c.CreationTime)
                    .ToListAsync();

                unitOfWork.Complete();
                return jobslist.MapTo<List<InboxViewDto>>().Select(c => new NameValue()
                {
                    Name = c.Status.ToStatusText(),
                    Value = ((int)c.Status).ToString()
                }).GroupBy(c => c.Value).Select(c => c.First()).ToList();

            }
        }

        /// <summary>
        /// Lists the user accounts that are members of the given organization unit.
        /// </summary>
        [HttpGet]
        public async Task<OrganizationUnitUserListDto[]> GetOrganizationUnitUserList(long organizationUnitId)
        {
            var tenantId = AbpSession.GetTenantId();

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var ou = await _organizationUnitRepository.GetAsync(organizationUnitId);
                var ouUsersIds = _userOrganizationUnitRepository
                                          .GetAll()
                                          .Where(c => c.OrganizationUnitId == organizationUnitId)
                                          .Select(x => x.UserId);

                // ouUsersIds is a query object and never null, so the membership filter always
                // applies. An unknown unit fails earlier, in GetAsync.
                var users = await dbContext.Set<Peltafen.Compliance.Authorization.Users.User>()
                                           .WhereIf(ouUsersIds is not null, c => ouUsersIds.Contains(c.Id))
                                           .ToArrayAsync();

                return users.MapTo<OrganizationUnitUserListDto[]>();
            }
        }

        /// <summary>
        /// Returns an organization unit's display name and the Id and UserName of each of its
        /// members, for picking an assignee.
        /// </summary>
        [HttpGet]
        public async Task<ChoiceTargetOUUsers> GetChoiceTargetOUUsers(string choiceTargetId, long organizationUnitId)
        {
            var tenantId = AbpSession.GetTenantId();

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                var ou = await _organizationUnitRepository.GetAsync(organizationUnitId);

                var ouUsersIds = _userOrganizationUnitRepository.GetAll()
                                                                .Where(c => c.OrganizationUnitId == organizationUnitId)
                                                                .Select(x => x.UserId);

                var choiceTargetOUUsers = new ChoiceTargetOUUsers()
                {
                    OUName = ou.DisplayName,
                    Users = await _dbContextProvider.GetDbContextAsync().Result.Set<User>()
                                                    .Where(c => ouUsersIds.Contains(c.Id))
                                                    .Select(c => new UserIdInfo()
                                                    {
                                                        Id = c.Id,
                                                        UserName = c.UserName
                                                    })
                                                    .ToListAsync()
                };
                return choiceTargetOUUsers;
            }

        }

        /// <summary>
        /// Pages the leader inbox of one unit. Only jobs of the session tenant are included,
        /// optionally narrowed to one status. The query keeps jobs assigned to input.UserId, plus
        /// escalated jobs past their PostponedUntil that are assigned to a unit member.
        /// </summary>
        [HttpPost]
        public async Task<Abp.Application.Services.Dto.PagedResultDto<InboxViewDto>> GetInboxForLeader(GetInboxForLeaderInput input)
        {
            using (var unitOfWork = UnitOfWorkManager.Begin())
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var totalCount = 0;

                var ou = await _organizationUnitRepository.GetAll().FirstOrDefaultAsync(c => c.Id == input.OrganizationUnitId);
                var ouUsersIds = _userOrganizationUnitRepository
                                          .GetAll()
                                          .Where(c => c.OrganizationUnitId == input.OrganizationUnitId)
                                          .Select(c => c.UserId);


                var inboxViewDtoList = new List<InboxViewDto>();

                // Without a session user, the result is empty with a count of 0.
                if (AbpSession.UserId.HasValue)
                {
                    IQueryable<InboxViewDto> query = dbContext.Set<Job>()
                                .Where(c => c.OrganizationUnitId == ou.Id &&
                                            c.TenantId == AbpSession.GetTenantId())
                                .Where(c => input.EventType == null || c.Status == ((JobStatus)input.EventType))
                                .Where(c => c.AssignedTo == input.UserId ||
                                            (c.Status.HasFlag(JobStatus.Escalated) && c.PostponedUntil < Clock.Now && ouUsersIds.Contains(c.AssignedTo.Value)))
                                .Select(x => new InboxViewDto
                                {
                                    JobId = x.Id,
                                    OrganizationUnitId = x.OrganizationUnitId,
                                    OrganizationUnitName = ou.DisplayName,
                                    TenantWorkflowInstanceId = x.WorkflowInstanceID,
                                    Priority = x.Priority,
                                    CreationTime = x.CreationTime,
                                    WorkflowInstanceReference = x.WorkflowInstance.WorkflowCode,
                                    StepCode = x.Step.Code,
                                    StepDescription = x.Step.Description,
                                    Status = x.Status,
                                    ReceivedDate = x.ReceptionDate,
                                    AssignedTo = x.AssignedTo,
                                    PostponedUntil = x.PostponedUntil,
                                    WorkflowInstanceCode = x.WorkflowInstance.WorkflowCode,
                                    WorkflowInstanceDescription = x.WorkflowInstance.Description,
                                    FromOrganizationUnitId = x.FromOrganizationUnitId,
                                    FromOrganizationUnitName = x.FromOrganizationUnitName,
                                    FromStepDescription = x.FromStepDescription,
                                    Description = x.Description
                                })
                               .OrderByDescending(c => c.Priority)
                               .ThenByDescending(c => c.CreationTime);

                    // The count and the list run as two queries over the same filtered query, so
                    // TotalCount equals the number of rows returned.
                    totalCount = await query.CountAsync();
                    inboxViewDtoList = (await query.ToListAsync()).MapTo<List<InboxViewDto>>();
                }
                unitOfWork.Complete();
                return new PagedResultDto<InboxViewDto>(totalCount, inboxViewDtoList);
            }
        }

        /// <summary>
        /// Pages the inbox of the session user for one unit, covering jobs the user is assigned to
        /// or created, optionally narrowed to one status, sorted by priority and then creation
        /// time.
        /// </summary>
        [HttpPost]
        public async Task<Abp.Application.Services.Dto.PagedResultDto<InboxViewDto>> GetInboxForUser(GetInboxInput input)
        {
            using (CurrentUnitOfWork.SetTenantId(AbpSession.GetTenantId()))
            {
                ComplianceDbContext dbContext = await _dbContextProvider.GetDbContextAsync();

                var ou = await _organizationUnitRepository.GetAll().FirstOrDefaultAsync(c => c.Id == input.OrganizationUnitId);

                var totalCount = 0;
                var inboxViewDtoList = new List<InboxViewDto>();

                if (AbpSession.UserId.HasValue)
                {
                    IQueryable<InboxViewDto> query = dbContext.Set<Job>()
                                .Where(c => c.OrganizationUnitId == ou.Id &&
                                            c.TenantId == AbpSession.GetTenantId())
                                .Where(c => input.EventType == null || c.Status == ((JobStatus)input.EventType))
                                .WhereIf(AbpSession.UserId != default, c => c.AssignedTo == AbpSession.UserId || c.CreationUserId == AbpSession.UserId)
                                .Select(x => new InboxViewDto
                                {
                                    JobId = x.Id,
                                    OrganizationUnitId = x.OrganizationUnitId,
                                    OrganizationUnitName = ou.DisplayName,
                                    TenantWorkflowInstanceId = x.WorkflowInstanceID,
                                    Priority = x.Priority,
                                    CreationTime = x.CreationTime,
                                    WorkflowInstanceReference = x.WorkflowInstance.WorkflowCode,
                                    StepCode = x.Step.Code,
                                    StepDescription = x.Step.Description,
                                    Status = x.Status,
                                    ReceivedDate = x.ReceptionDate,
                                    AssignedTo = x.AssignedTo,
                                    PostponedUntil = x.PostponedUntil,
                                    WorkflowInstanceCode = x.WorkflowInstance.WorkflowCode,
                                    WorkflowInstanceDescription = x.WorkflowInstance.Description,
                                    FromOrganizationUnitId = x.FromOrganizationUnitId,
                                    FromOrganizationUnitName = x.FromOrganizationUnitName,
                                    FromStepDescription = x.FromStepDescription,
                                    Description = x.Description
                                })
                               .OrderByDescending(c => c.Priority)
                               .ThenByDescending(c => c.CreationTime);
                    // TotalCount leaves out jobs whose status is exactly Finalized or Cancelled.
                    // The item list is not narrowed that way, so it can hold more rows than the
                    // count.
                    totalCount = await query.Where(c => c.Status != JobStatus.Finalized &&
                                                        c.Status != JobStatus.Cancelled)
                                            .CountAsync();

                    inboxViewDtoList = (await query.ToListAsync()).MapTo<List<InboxViewDto>>().ToList();
                }
                return new PagedResultDto<InboxViewDto>(totalCount, inboxViewDtoList);
            }
        }

        /// <summary>
        /// Builds the inbox header for the session user: whether the user leads any unit, which of
        /// the user's own units they lead, and the units available to them.
        /// </summary>
        [HttpGet]
        public async Task<InboxViewModel> GetInbox()
        {
            var userId = AbpSession.UserId.Value;
            var tenantId = AbpSession.GetTenantId();

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                IQueryable<long> userOrganizationUnitIds = _userOrganizationUnitRepository
                                                                .GetAll()
                                                                .Where(c => c.UserId == userId)
                                                                .Select(c => c.OrganizationUnitId);

                // dbo.GetUserIsLeaderOf is called as a table function with the tenant and user.
                // IgnoreQueryFilters stops the context's global filters from being added on top of
                // the function's result.
                IQueryable<long> userIsLeaderOf = (await _dbContextProvider.GetDbContextAsync())
                                                                .Set<UserOUnit>()
                                                                .FromSqlInterpolated($"SELECT * FROM dbo.GetUserIsLeaderOf ({tenantId}, {AbpSession.UserId})")
                                                                .IgnoreQueryFilters().Select(c => c.Id);

                // AmILeader is true when the leader query returns any row. MyLeaderOn is the
                // user's membership units that also appear among led units. For example,
                // membership units {1, 2, 5} and led units {2, 9} give [2].
                return new InboxViewModel()
                {
                    AmILeader = userIsLeaderOf.Any(),
                    MyLeaderOn = userOrganizationUnitIds.Where(c => userIsLeaderOf.Contains(c)).ToList(),
                    OrganizationUnits = await (await _dbContextProvider.GetDbContextAsync()).Set<UserOUnit>()
                                                                .FromSqlInterpolated($"SELECT * FROM dbo.GetOrganizationUnitsForUser({tenantId}, {userId})")
                                                                .IgnoreQueryFilters()
                                                                .ToListAsync()
                };
            }
        }
    }
}
