/*
 * Carries out workflow operations on the EF context: loading a definition with its units, steps
 * and choices into info objects, starting an instance with its first job and inbox entry,
 * forwarding a finished job along a choice, and sending a job back to its previous job's step. It
 * also postpones a job into a copy with a later due date, force-closes an instance, and lets a
 * user claim an unassigned job through raw SQL. New jobs link to the job they follow through
 * Previous. Each write method ends in a save. TenantOU holds one row of the claim query.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Organizations;
using Abp.Threading;
using Abp.Timing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Processes;
using Peltafen.Compliance.Queues;
using Peltafen.Compliance.Queues.NorthStar.Events;
using Abp;
using Abp.Extensions;
using Peltafen.Compliance.Data.Query;

namespace Peltafen.Compliance.Workflows
{
    public partial class WorkflowService : DomainService, ITransientDependency
    {
        /// <summary>
        /// Builds the full definition in several round trips: the definition row with FileType and
        /// EventType, then its units, then each step with the step's units, then each choice with
        /// its targets, one query per step and per choice. For a definition with 5 steps and 3
        /// choices that is 1 + 1 + 1 + 5 + 1 + 3 = 12 queries. The tenant is matched explicitly in
        /// the first query.
        /// </summary>
        public async Task<WorkflowDefinitionInfo> LoadWorkflowDefinitionByIdAsync(int tenantId, string workflowId, bool throwValidationExceptionIfNotFound = true)
        {
            var cntx = GetContext();

            var def = await cntx.WorkflowDefinitions.Include(w => w.FileType).Include(w => w.EventType).Where(wd => wd.TenantId == tenantId && wd.Id == workflowId).FirstOrDefaultAsync();
            if (throwValidationExceptionIfNotFound && def == null)
                throw new ValidationException($"Workflow definition {workflowId} not found for tenant {tenantId}");

            var wf = ObjectMapper.Map<WorkflowDefinitionInfo>(def);
            // A definition loaded before in this unit of work has its units, steps and choices filled, and the
            // mapper copies them; the info holds only those added below.
            wf.OrganizationUnits.Clear();
            wf.Steps.Clear();
            wf.Choices.Clear();

            // Definition-level units carry only the unit id and its Level into the info.
            var defWorkflowOus = await cntx.WorkflowDefinitionOUs.Where(ou => ou.WorkflowDefinitionId == def.Id).ToListAsync();
            wf.OrganizationUnits.AddRange(defWorkflowOus.Select(o => new WorkflowDefinitionOUInfo()
            {
                Id = o.OrganizationUnitId,
                Level = o.Level
            }));

            var steps = await cntx.Steps.Where(s => s.WorkflowDefinitionId == def.Id).ToListAsync();
            foreach (var step in steps)
            {
                var stepInfo = ObjectMapper.Map<StepInfo>(step);

                // Step units whose organization unit is soft-deleted are dropped, so a step can
                // hold fewer units than it has rows.
                var stepWorkflowOUs = await cntx.StepOrganizationUnits.Where(s => s.StepId == step.Id).Where(s => s.OrganizationUnit.IsDeleted == false).ToListAsync();
                stepInfo.OrganizationUnits.AddRange(stepWorkflowOUs.Select(o => new WorkflowDefinitionOUInfo()
                {
                    Id = o.OrganizationUnitId,
                    Level = o.Level
                }));

                wf.Steps.Add(stepInfo);
            }

            // Choices are found through their origin step's WorkflowDefinitionId, not the choice's
            // own, and Include loads that origin step with them.
            var wfChoices = await cntx.Choices.Include(c => c.Origin).Where(c => c.Origin.WorkflowDefinitionId == def.Id).ToListAsync();
            foreach (var choice in wfChoices)
            {
                var choiceInfo = ObjectMapper.Map<ChoiceInfo>(choice);

                var targets = await cntx.ChoiceTargets.Where(t => t.ChoiceId == choice.Id).ToListAsync();
                // The mapped target list replaces whatever the choice mapping put in Targets.
                choiceInfo.Targets = ObjectMapper.Map<List<ChoiceTargetInfo>>(targets);

                wf.Choices.Add(choiceInfo);
            }

            return wf;
        }

        /// <summary>
        /// Looks up the instance by id with tenancy filters switched off, so it is found whatever
        /// tenant the session is in, then loads its definition under the tenantId given. The
        /// instance must exist, since its WorkflowDefinitionId is read without a check.
        /// </summary>
        public async Task<WorkflowDefinitionInfo> LoadWorkflowDefinitionForInstanceAsync(int tenantId, string instanceId)
        {
            DisableTenancyFilters();
            var instance = await GetContext().WorkflowInstances.FirstOrDefaultAsync(wi => wi.Id == instanceId);
            return await LoadWorkflowDefinitionByIdAsync(tenantId, instance.WorkflowDefinitionId);
        }

        /// <summary>
        /// Maps only the definition row, with no units, steps or choices, and runs synchronously;
        /// LoadWorkflowDefinitionByIdAsync is the path that fills those.
        /// </summary>
        public WorkflowDefinitionInfo GetDefinitionById(int tenantId, string workflowId, bool throwValidationExceptionIfNotFound = true)
        {
            var def = GetContext().WorkflowDefinitions.Where(t => t.TenantId == tenantId && t.Id == workflowId).FirstOrDefault();
            if (throwValidationExceptionIfNotFound && def == null)
                throw new ValidationException($"Workflow definition {workflowId} not found for tenant {tenantId}");
            return ObjectMapper.Map<WorkflowDefinitionInfo>(def);
        }

        /// <summary>
        /// True only when a first step exists, it is a User step, and its assignee belongs to at
        /// least one organization unit. For example, a first step of type Organization gives false,
        /// as does a User step whose assignee has no UserOrganizationUnits row.
        /// </summary>
        public bool IsValidForStart(WorkflowDefinitionInfo def)
        {
            var firstStep = def.FirstStep;
            return firstStep != null
                && (firstStep.Type == StepType.User
                    && GetContext().UserOrganizationUnits.Where(u => u.UserId == firstStep.AssigneeID).Any());
        }

        /// <summary>
        /// Checks only that a first step exists; unlike IsValidForStart it does not look at the
        /// step's type or assignee.
        /// </summary>
        public void EnsureDefinitionIsValidForStart(WorkflowDefinitionInfo def)
        {
            var firstStep = def.FirstStep;
            if (firstStep == null)
                throw new InvalidOperationException($"First step not found for workflow definition {def.Id}");
        }

        /// <summary>
        /// Loads the current tenant's definition in one projected query, with steps carrying their
        /// units (TargetLevel included) and requested attachments, and with choices. It then hands
        /// off to the overload below with a SqlServerApi over the same context and the session's
        /// tenant and user.
        /// </summary>
        public string StartWorkflow(StartWorkflow startInfo, bool failIfCannotBeAssigned = true)
        {
            var context = GetContext();
            var definition = context.WorkflowDefinitions.Where(w => w.TenantId == GetCurrentTenantId() && w.Id == startInfo.WorkflowDefinitionId)
                               .Select(w => new WorkflowDefinitionInfo
                               {
                                   Id = w.Id,
                                   Name = w.Name,
                                   TenantId = w.TenantId,
                                   InitialStepId = w.InitialStepId,
                                   FileTypeId = w.FileTypeId,
                                   FileType = w.FileType,
                                   EventType = w.EventType,
                                   EventTypeId = w.EventTypeId,
                                   Steps = context.Steps.Where(s => s.WorkflowDefinitionId == w.Id)
                                       .Include(st => st.Responsible)
                                       .Include(w => w.AssociatedAttachmentSource)
                                       .Select(s => new StepInfo
                                       {
                                           Id = s.Id,
                                           TenantId = s.TenantId,
                                           Code = s.Code,
                                           Description = s.Description,
                                           AssociatedAttachmentSource = s.AssociatedAttachmentSource,
                                           AssociatedAttachmentSourceID = s.AssociatedAttachmentSourceID,
                                           AssociatedContentStatus = s.AssociatedContentStatus,
                                           AssociatedContentStatusID = s.AssociatedContentStatusID,
                                           GenerateAttachmentNumber = s.GenerateAttachmentNumber,
                                           AttachmentMaxNumberGen = s.AttachmentMaxNumberGen,
                                           AssigneeID = s.AssigneeID,
                                           Assignee = s.Assignee,
                                           CanRevert = s.CanRevert,
                                           CanForward = s.CanForward,
                                           CanPoponed = s.CanPoponed,
                                           Expirable = s.Expirable,
                                           ClosesFileOnCompletion = s.ClosesFileOnCompletion,
                                           DaysNumberToExpire = s.DaysNumberToExpire,
                                           ExpirationMessage = s.ExpirationMessage,
                                           IsEditable = s.IsEditable,
                                           Type = s.Type,
                                           Code2 = s.Code2,
                                           ExpirationFlags = s.ExpirationFlags,
                                           ExpirationTimeUnit = s.ExpirationTimeUnit,
                                           StartExpirationOn = s.StartExpirationOn,
                                           PosponeToConfig = s.PosponeToConfig,
                                           PosponeDaysNumberToExpire = s.PosponeDaysNumberToExpire,
                                           OrganizationUnits = context.StepOrganizationUnits.Where(s2 => s2.StepId == s.Id)
                                           .Select(su => new WorkflowDefinitionOUInfo
                                           {
                                               Level = su.Level,
                                               TargetLevel = su.TargetLevel,
                                               Id = su.OrganizationUnitId
                                           }).ToList(),
                                           RequestedStepAttachments = s.RequestedStepAttachments.Select(ra => new StepAttachmentInfo()
                                           {
                                               StepId = ra.StepId,
                                               AttachmentTypeId = ra.AttachmentTypeId,
                                               AttachmentType = ra.AttachmentType,
                                               Required = ra.Required
                                           }).ToList()
                                       }).ToList(),
                                   Choices = context.Choices.Where(c => c.WorkflowDefinitionId == w.Id).Select(c => new ChoiceInfo
                                   {
                                       AuthorId = c.AuthorId,
                                       AllowMultipleTargetUserAssignments = c.AllowMultipleTargetsUserAssignments,
                                       ChoiceLabel = c.ChoiceLabel,
                                       Id = c.Id,

                                       OriginId = c.OriginId,
                                       TargetReferenceType = c.TargetReferenceType,
                                       ForegroundColor = c.ForegroundColor,
                                       IconPath = c.IconPath,
                                       TargetReferenceId = c.TargetReferenceId,
                                   }).ToList()
                               })
                               .FirstOrDefault();

            return this.StartWorkflow(new SqlServerApi(context), definition, startInfo, GetCurrentTenantId(), GetCurrentUserId(), failIfCannotBeAssigned);
        }

        /// <summary>
        /// Creates the instance, its first job and an inbox entry for the recipient. Problems found
        /// inside the try are gathered into one ValidationException, which is thrown before
        /// anything is saved. The two checks ahead of the try throw ArgumentNullException directly.
        /// After the first save a StartWorkflowEvent is added and saved in a second call, and the
        /// new instance id is returned.
        /// </summary>
        public string StartWorkflow(SqlServerApi dbapi, WorkflowDefinitionInfo definition, StartWorkflow startInfo, int tenantId, long userId, bool failIfCannotBeAssigned = true)
        {
            var firstStep = definition.FirstStep;
            ValidationException validationErrors = new ValidationException();
            WorkflowInstance instance = null;
            WorkflowInboxInfo inboxInfo = new WorkflowInboxInfo();

            inboxInfo.WorkflowDefinitionId = startInfo.WorkflowDefinitionId;
            inboxInfo.ToTenantId = tenantId;

            // A first step must exist and have at least one unit at START_LEVEL; these two
            // failures come out as ArgumentNullException, not as validation errors.
            if (firstStep == null)
                throw new ArgumentNullException("Steps null");
            else if (firstStep.OrganizationUnits == null || !(firstStep.OrganizationUnits.Where(o => o.Level == ouLevel.START_LEVEL).Any()))
                throw new ArgumentNullException("Start OU null");
            try
            {
                // The caller's InitialOrganizationUnit has to be one of the first step's
                // START_LEVEL units; for example, with start units 4 and 9, passing 12 fails here.
                if (!firstStep.OrganizationUnits.Where(o => o.Level == ouLevel.START_LEVEL).Where(o => o.Id == startInfo.InitialOrganizationUnit).Any())
                    throw new ValidationException($"Organization unit definied is not the same of the start workflow step!");

                instance = new WorkflowInstance
                {
                    TenantId = tenantId,
                    WorkflowCode = startInfo.FileCode,
                    WorkflowDefinitionId = definition.Id,
                    Priority = startInfo.Priority,
                    Notes = startInfo.Notes,
                    ExpirationDate = startInfo.ExpirationDate,
                    ExpirationObservation = startInfo.ExpirationObservation,
                    ExpirationType = startInfo.ExpirationType,
                    EventType = definition.EventType,
                    EventTypeId = definition.EventTypeId,
                    CreatorId = userId
                };

                // A file type is required whether or not a number is generated. When
                // GenerateFileNumber is set, definition.FileType must also be loaded, since its
                // MaxNumber is read.
                if (!definition.FileTypeId.HasValue)
                    throw new ValidationException($"FileType not defined for definition {definition.Id}");

                if (startInfo.GenerateFileNumber)
                {
                    // RunSync blocks on the async sequence call because this method is
                    // synchronous; the generated code replaces any FileCode the caller sent.
                    var seq = AsyncHelper.RunSync(() => CreateGetFileTypeSequenceAsync(tenantId, definition.FileTypeId.Value, definition.FileType.MaxNumber));
                    instance.WorkflowCode = seq.Code.ToString();
                }

                // The empty check comes after generation, so it applies to whichever code ended up
                // on the instance.
                if (string.IsNullOrWhiteSpace(instance.WorkflowCode))
                    throw new ValidationException($"File code cannot be empty");

                if (startInfo.GenerateAttachmentNumber)
                {
                    var seq = AsyncHelper.RunSync(() => CreateGetAttachmentNumberSequenceAsync(tenantId));
                    // For example, sequence value 42 with AttachmentMaxNumberGen 6 gives "000042";
                    // a value already as long as the width is kept unchanged.
                    var padded = seq.ToString().PadLeft(firstStep.AttachmentMaxNumberGen, '0');
                    instance.AttachmentNumber = padded;
                }
                else
                {
                    // Without generation, the attachment number is the attachment's Code when
                    // there is one; with neither, AttachmentNumber stays unset.
                    if (startInfo.Attachment != null)
                        instance.AttachmentNumber = startInfo.Attachment.Code;
                }

                dbapi.WorkflowInstances.Add(instance);

                if (startInfo.Attachment != null)
                    dbapi.FileAttachments.Add(startInfo.Attachment);

                inboxInfo.OriginWorkflowInstanceId = instance.Id;

                Job job = null;
                // Only User and Organization steps produce a job here.
                switch (firstStep.Type)
                {
                    case StepType.User:
                        // A User step needs an AssigneeID. Value on a null one throws
                        // InvalidOperationException, which the general catch below turns into a
                        // validation error with its message. The assignee is also the inbox
                        // recipient.
                        inboxInfo.ToUserId = firstStep.AssigneeID.Value;

                        // The due date is the current Brazil time plus the step's
                        // DaysNumberToExpire, passed through NextWorkingDay with 1 and the tenant;
                        // both out values are discarded.
                        job = new JobUser
                        {
                            Code = firstStep.Code,
                            UsesCode = firstStep.Code,
                            UsesDescription = firstStep.Description,
                            TenantId = tenantId,
                            IsNotificationNeeded = true,
                            Description = firstStep.Description,
                            WorkflowInstance = instance,
                            Attachment = startInfo.Attachment,
                            AttachmentId = startInfo.Attachment?.Id,
                            OrganizationUnitId = startInfo.InitialOrganizationUnit,
                            AssignedTo = firstStep.AssigneeID.Value,
                            ExpectedToBeCompletedOn = NextWorkingDay(
                                DateUtils.GetCurrentBrazilTime().AddDays(firstStep.DaysNumberToExpire),
                                1,
                                tenantId,
                                out var _,
                                out var _
                                ),
                        };
                        break;
                    case StepType.Organization:
                        // An Organization job goes to the first step unit at TARGET_LEVEL and
                        // takes that unit's TargetLevel, so such a step needs one.
                        job = new JobOrganizationUnit
                        {
                            Code = firstStep.Code,
                            UsesCode = firstStep.Code,
                            UsesDescription = firstStep.Description,
                            TenantId = tenantId,
                            Description = firstStep.Description,
                            IsNotificationNeeded = true,
                            WorkflowInstance = instance,
                            Attachment = startInfo.Attachment,
                            AttachmentId = startInfo.Attachment?.Id,

                            WorkflowOrganizationUnit = new WorkflowOrganizationUnit { OrganizationUnitId = firstStep.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().Id },
                            OrganizationUnitLevel = firstStep.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().TargetLevel
                        };
                        break;
                }

                // Requested attachment types are read from the database for the first step, not
                // from the definition info. Each becomes a JobRequestedAttachment on the new job
                // with the same Required flag and the start attachment.
                var requestedStepAttachments = dbapi.RequestedStepAttachments.Where(a => a.StepId == firstStep.Id).ToList();
                foreach (var stepAttachment in requestedStepAttachments)
                {
                    dbapi.JobRequestedAttachments.Add(new JobRequestedAttachment
                    {
                        Attachment = job.Attachment,
                        AttachmentType = stepAttachment.AttachmentType,
                        Job = job,
                        JobId = job.Id,
                        Required = stepAttachment.Required
                    });
                }

                // With ForDistribution the job has no ReceptionDate; otherwise it gets the current
                // Brazil time.
                if (!startInfo.ForDistribution)
                    job.ReceptionDate = DateUtils.GetCurrentBrazilTime();

                // The step link and the revert, forward and postpone flags are copied from the
                // first step onto the job.
                job.StepId = firstStep.Id;
                job.WorkflowDefinitionId = definition.Id;
                job.CanRevert = firstStep.CanRevert;
                job.CanForward = firstStep.CanForward;
                job.CanPoponed = firstStep.CanPoponed;

                if (job != null)
                    dbapi.Jobs.Add(job);
            }
            catch (ValidationException ve)
            {
                // Errors carried by a ValidationException are merged as they are.
                validationErrors.Errors.AddRange(ve.Errors);
            }
            catch (Exception ex)
            {
                // Any other exception becomes one error holding its message, and is logged.
                validationErrors.Errors.Add(new ValidationError(ex.Message));
                Logger.Error(ex.Message, ex);
            }

            // Nothing is written when any error was gathered: the inbox entry and both saves come
            // after this throw.
            if (validationErrors.HasErrors)
                throw validationErrors;

            dbapi.WorkflowInboxes.Add(inboxInfo);
            // This save stores the instance, attachment, job, requested attachments and inbox
            // entry together; the application event is added only after it returns.
            dbapi.SaveChanges();

            IApplicationEvent appEvt;

            appEvt = new StartWorkflowEvent()
            {
                TenantId = tenantId,
                WorkflowDefinitionId = startInfo.WorkflowDefinitionId,
                InstanceId = instance.Id,
                Code = instance.WorkflowCode
            };

            dbapi.AppEvents.Add(appEvt);
            dbapi.SaveChanges();

            return instance.Id;
        }

        /// <summary>
        /// Closes an instance by hand. It refuses while open jobs remain, records the finalization
        /// reason, and can persist the open top-level bundles. It then marks the instance Finalized
        /// at Clock.Now, all in one SaveChangesAsync.
        /// </summary>
        public async Task ForceClosureAsync(ForceClosure forceClosureInfo)
        {
            var cntx = GetContext();
            // SingleOrDefault throws if two instances share the id; a missing one gives the
            // validation error below.
            var instance = await cntx.WorkflowInstances.Where(wi => wi.Id == forceClosureInfo.InstanceId).SingleOrDefaultAsync();
            if (instance == null)
                throw new ValidationException($"No workflow instance with ID {forceClosureInfo.InstanceId} found.", nameof(forceClosureInfo.InstanceId));
            // Any open job blocks closure, but for the top-level bundles that closure is asked to close.
            // The error message lists their codes.
            var jobErrors = cntx.Jobs.Where(j => j.WorkflowInstanceID == instance.Id && j.Status == JobStatus.Open &&
                                                 !(forceClosureInfo.CloseTreatedBundles && j is JobBundle && (((JobBundle)j).BundleId == null || ((JobBundle)j).BundleId == 0)))
                                     .Select(j => j.Code).ToArray();
            if (jobErrors != null && jobErrors.Length > 0)
                throw new ValidationException($"The workflow has the following jobs in status open and cannot have its status updated: {string.Join(", ", jobErrors)}");

            cntx.WorkflowInstanceFinalizationReasons.Add(new WorkflowFinalizationReason()
            {
                Instance = instance,
                FinalizationReason = forceClosureInfo.FinalizationReasonId
            });

            // One batch id is shared by every bundle persisted in this closure.
            var batchId = Guid.NewGuid().ToString();

            if (forceClosureInfo.CloseTreatedBundles)
            {
                // This is the same filter that exempted bundles from the open-job check, so each
                // open job the check let through is persisted here. For example, open bundles A
                // with BundleId 0 and B with BundleId 3 fail the check because of B; with only A
                // open, A is persisted.
                var openBundles = await cntx.Jobs.OfType<JobBundle>().Where(jb => jb.WorkflowInstanceID == instance.Id && jb.Status == JobStatus.Open && (jb.BundleId == null || jb.BundleId == 0)).ToListAsync();
                foreach (var b in openBundles)
                {
                    b.PersistRecorded(batchId);
                }
            }

            instance.Status = WorkflowInstanceStatus.Finalized;
            instance.CompletedAt = Clock.Now;

            await cntx.SaveChangesAsync();
        }
        /// <summary>
        /// Creates the next job after a finished one. The job must exist in the instance, be
        /// Finalized and have CanForward. The target step, the choice and the origin step are then
        /// resolved from the loaded definition. The new job links back through Previous, has the
        /// job type of the target step, and gets one JobTargetUserAssignment per assignment for the
        /// chosen choice. Errors inside the try are gathered and thrown before the single save.
        /// </summary>
        public async Task ForwardAsync(ForwardWorkflow forwardInfo)
        {
            var cntx = GetContext();
            var instance = await cntx.WorkflowInstances.Where(wi => wi.Id == forwardInfo.InstanceId).SingleOrDefaultAsync();
            var fromJob = await cntx.Jobs.Where(j => j.WorkflowInstanceID == instance.Id && j.Id == forwardInfo.FromJobId).SingleOrDefaultAsync();

            ValidationException validationErrors = new ValidationException();

            if (fromJob == null)
                throw new ValidationException($"Job {forwardInfo.FromJobId} not found for workflow instance {forwardInfo.InstanceId}");
            if (fromJob.Status != JobStatus.Finalized)
                throw new ValidationException($"Cannot forward job {forwardInfo.FromJobId} because it is not in a completed state.");
            if (!fromJob.CanForward)
                throw new ValidationException($"Job {forwardInfo.FromJobId} cannot be forwarded");

            // The definition row is read for the session tenant and then loaded in full through
            // LoadWorkflowDefinitionByIdAsync.
            var definition = await GetContext().WorkflowDefinitions.Where(t => t.TenantId == GetCurrentTenantId() && t.Id == instance.WorkflowDefinitionId).FirstOrDefaultAsync();
            var def = await LoadWorkflowDefinitionByIdAsync(definition.TenantId, definition.Id);

            StepInfo step = null;
            // The target step is the one whose code equals ChoiceId when such a step exists. Only
            // otherwise is ChoiceId matched against step ids.
            if (def.Steps.Any(s => s.Code == forwardInfo.ChoiceId))
                step = def.Steps.Where(s => s.Code == forwardInfo.ChoiceId).FirstOrDefault();
            else
                step = def.Steps.Where(s => s.Id == forwardInfo.ChoiceId).FirstOrDefault();
            if (step == null)
                throw new ValidationException($"Choice {forwardInfo.ChoiceId} not found for workflow instance {forwardInfo.InstanceId}");

            ChoiceInfo choice = null;
            // When any choice starts at the job's step, only those are searched for one that
            // targets the step, and finding none gives the error below. Only when no choice starts
            // there is any choice targeting the step code accepted. For example, from step A whose
            // only choice leads to B, forwarding to C fails, while from a step with no choices a
            // choice X→C is taken.
            if (def.Choices.Any(c => c.Origin.Code == fromJob.UsesCode))
                choice = def.Choices.Where(c => c.Origin.Code == fromJob.UsesCode).Where(c => c.Targets.Select(t => t.ReferenceId).Contains(step.Code)).FirstOrDefault();
            else
                choice = def.Choices.Where(c => c.Targets.Select(t => t.ReferenceId).Contains(step.Code)).FirstOrDefault();
            if (choice == null)
                throw new ValidationException($"Step {forwardInfo.ChoiceId} not found for workflow instance {forwardInfo.InstanceId}");

            // The origin step is the definition step whose code equals the finished job's
            // UsesCode; its Type decides the self-assignment rule further down.
            var origin = def.Steps.Where(s => s.Code == fromJob.UsesCode).FirstOrDefault();
            if (origin == null)
                throw new ValidationException($"Origin step {fromJob.UsesCode} not found for workflow instance {forwardInfo.InstanceId}");

            Job job = null;
            try
            {
                var target = choice.Targets.Where(t => t.ReferenceId == step.Code).FirstOrDefault();
                if (target == null)
                    throw new ValidationException($"Choice {choice.Id} does not target step {forwardInfo.ChoiceId}");

                switch (step.Type)
                {
                    case StepType.User:
                        // A User job takes its assignee from TargetUserId and its unit from the
                        // request. A missing TargetUserId throws InvalidOperationException on
                        // Value, which is gathered as a validation error.
                        job = new JobUser
                        {
                            Previous = fromJob,
                            Code = target.ReferenceId,
                            UsesCode = target.ReferenceId,
                            UsesDescription = step.Description,
                            TenantId = fromJob.TenantId,
                            Description = step.Description,
                            IsNotificationNeeded = true,
                            WorkflowInstance = instance,
                            OrganizationUnitId = forwardInfo.OrganizationUnitId,
                            Attachment = fromJob.Attachment,
                            AttachmentId = fromJob.AttachmentId,
                            AssignedTo = forwardInfo.TargetUserId.Value,
                            ExpectedToBeCompletedOn = NextWorkingDay(
                                DateUtils.GetCurrentBrazilTime().AddDays(step.DaysNumberToExpire),
                                1,
                                fromJob.TenantId,
                                out var _,
                                out var _
                                ),
                        };
                        break;
                    case StepType.Organization:
                        // An Organization job goes to the target step's first TARGET_LEVEL unit
                        // and takes that unit's TargetLevel.
                        job = new JobOrganizationUnit
                        {
                            Previous = fromJob,
                            Code = target.ReferenceId,
                            UsesCode = target.ReferenceId,
                            UsesDescription = step.Description,
                            TenantId = fromJob.TenantId,
                            Description = step.Description,
                            IsNotificationNeeded = true,
                            WorkflowInstance = instance,
                            Attachment = fromJob.Attachment,
                            AttachmentId = fromJob.AttachmentId,

                            WorkflowOrganizationUnit = new WorkflowOrganizationUnit { OrganizationUnitId = step.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().Id },
                            OrganizationUnitLevel = step.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().TargetLevel
                        };
                        break;
                }

                if (!forwardInfo.ForDistribution)
                    job.ReceptionDate = DateUtils.GetCurrentBrazilTime();

                job.StepId = step.Id;
                job.WorkflowDefinitionId = def.Id;
                // Revert and postpone permissions carry over from the finished job, while
                // forwarding follows the target step.
                job.CanRevert = fromJob.CanRevert;
                job.CanForward = step.CanForward;
                job.CanPoponed = fromJob.CanPoponed;

                if (job != null)
                    cntx.Jobs.Add(job);

                // Only assignments whose ChoiceTargetId equals the resolved choice's Id count; the
                // others are ignored.
                var assignments = forwardInfo.Assignments?
                    .Where(atassign => atassign.ChoiceTargetId == choice.Id)
                    .ToList();
                // For example, two counted assignments on a choice that does not allow multiple
                // targets add one error here. The loop below is then skipped, because the error
                // count is no longer zero.
                if (choice.AllowMultipleTargetUserAssignments == false
                        && assignments != null && assignments.Count > 1)
                    validationErrors.Errors.Add(new ValidationError($"Choice has set to accept only one target"));

                if (forwardInfo.Assignments != null
                    && validationErrors.GetValidationErrors().Count() == 0)
                {
                    foreach (var assignment in forwardInfo.Assignments
                       .Where(atassign => atassign.ChoiceTargetId == choice.Id)
                       .ToList())
                    {
                        // With a single-target choice the one assignment must name the same user
                        // as TargetUserId.
                        if (!choice.AllowMultipleTargetUserAssignments
                            && assignment.TargetUserId != forwardInfo.TargetUserId)
                            validationErrors.Errors.Add(new ValidationError($"different target user to the job main assignee defined in the assignments, despite it being not allowed"));

                        // When the finished job's step is a User step and the forward is not for
                        // distribution, an assignment to the user who held the finished job is
                        // refused.
                        if (!forwardInfo.ForDistribution && origin.Type.HasValue && origin.Type.Value == StepType.User)
                        {
                            if (assignment.TargetUserId == fromJob.AssignedTo)
                                validationErrors.Errors.Add(new ValidationError($"One targetted assignment has the same user that forwarded it"));
                        }

                        // The assignment row is added even when this pass recorded an error; the
                        // throw after the catches keeps it from being saved.
                        cntx.JobTargetUsers.Add(new JobTargetUserAssignment() { Job = job, JobId = job.Id, UserId = assignment.TargetUserId });
                    }
                }
            }
            catch (ValidationException ve)
            {
                validationErrors.Errors.AddRange(ve.Errors);
            }
            catch (Exception ex)
            {
                validationErrors.Errors.Add(new ValidationError(ex.Message));
                Logger.Error(ex.Message, ex);
            }

            if (validationErrors.HasErrors)
                throw validationErrors;

            await cntx.SaveChangesAsync();
        }
        /// <summary>
        /// Sends work back to the step of the job before fromJob. It finds that previous job
        /// through PreviousId, the step whose code is its UsesCode, and a choice from fromJob's
        /// step that targets it. It then picks a receiving unit and adds a new job linked to
        /// fromJob. Exceptions here propagate instead of being gathered into one
        /// ValidationException.
        /// </summary>
        public async Task BackAsync(BackStep backInfo)
        {
            var cntx = GetContext();
            var instance = await GetContext().WorkflowInstances.Where(wi => wi.Id == backInfo.InstanceId).SingleOrDefaultAsync();

            var fromJob = await cntx.Jobs.Where(j => j.WorkflowInstanceID == instance.Id && j.Id == backInfo.FromJobId).SingleOrDefaultAsync();

            // A job with no PreviousId has nothing to go back to.
            if (!fromJob.PreviousId.HasValue)
                throw new ValidationException("Cannot go back a job without a previous", nameof(backInfo.FromJobId));

            var backToJob = await cntx.Jobs.Where(j => j.WorkflowInstanceID == instance.Id && j.Id == fromJob.PreviousId).SingleOrDefaultAsync();

            var definition = await GetContext().WorkflowDefinitions.Where(t => t.TenantId == GetCurrentTenantId() && t.Id == instance.WorkflowDefinitionId).FirstOrDefaultAsync();
            var wfInfo = await LoadWorkflowDefinitionByIdAsync(definition.TenantId, definition.Id);

            StepInfo step = null;
            step = wfInfo.Steps.Where(s => s.Code == backToJob.UsesCode).FirstOrDefault();
            if (step == null)
                throw new ValidationException($"Step {backInfo.JobCode} not found for workflow instance {backInfo.InstanceId}");

            ChoiceInfo choice = null;
            // The choice goes from the job's step back to the step before. Choice.Origin is not set by
            // LoadWorkflowDefinitionByIdAsync's explicit loops; this relies on the mapper having filled it.
            choice = wfInfo.Choices.Where(s => s.Origin.Code == fromJob.UsesCode && s.Targets.Any(t => t.ReferenceId == step.Code)).FirstOrDefault();
            if (choice == null)
                throw new ValidationException($"Choice {step.Code} target not found for workflow instance {backInfo.InstanceId}");

            var target = choice.Targets.Where(t => t.ReferenceId == step.Code).FirstOrDefault();
            if (target == null)
                throw new ValidationException($"Choice {choice.Id} does not target step {backInfo.JobCode}");

            // The receiving unit is picked among the step's units: first one that has child units,
            // else one whose parent is not among them. For example, with step units 10 and 11,
            // where 11's parent is 10 and 10 has children, 10 is picked. With units 20 and 21,
            // childless and with parents outside the set, whichever the query returns first is
            // taken.
            var stepOUids = step.OrganizationUnits.Select(o => o.Id).ToList();
            var receiverOus = await cntx.OrganizationUnits.Include(o => o.Children).Where(o => stepOUids.Contains(o.Id))
                .ToListAsync();

            OrganizationUnit backOu = receiverOus.Where(ou => ou.Children != null && ou.Children.Count > 0
                    && stepOUids.Contains(ou.Id))
                .FirstOrDefault();

            if (backOu == null)
                backOu = receiverOus.Where(o => !stepOUids.Contains(o.ParentId ?? 0))
                    .FirstOrDefault();

            Job job = null;
            try
            {
                switch (step.Type)
                {
                    case StepType.User:
                        // A User job goes to TargetUserId in the picked unit, with the due date
                        // worked out as in forwarding.
                        job = new JobUser
                        {
                            Code = target.ReferenceId,
                            UsesCode = target.ReferenceId,
                            UsesDescription = step.Description,
                            TenantId = fromJob.TenantId,
                            Description = step.Description,
                            Previous = fromJob,
                            IsNotificationNeeded = true,
                            WorkflowInstance = instance,
                            Attachment = fromJob.Attachment,
                            AttachmentId = fromJob.AttachmentId,
                            AssignedTo = backInfo.TargetUserId.Value,
                            OrganizationUnitId = backOu.Id,
                            ExpectedToBeCompletedOn = NextWorkingDay(
                                DateUtils.GetCurrentBrazilTime().AddDays(step.DaysNumberToExpire),
                                1,
                                fromJob.TenantId,
                                out var _,
                                out var _
                                ),
                        };
                        break;
                    case StepType.Organization:
                        // The Organization job records the picked unit as OrganizationUnitId and
                        // the step's first TARGET_LEVEL unit as its WorkflowOrganizationUnit.
                        job = new JobOrganizationUnit
                        {
                            Code = target.ReferenceId,
                            UsesCode = target.ReferenceId,
                            UsesDescription = step.Description,
                            TenantId = fromJob.TenantId,
                            Description = step.Description,
                            Previous = fromJob,
                            IsNotificationNeeded = true,
                            WorkflowInstance = instance,
                            Attachment = fromJob.Attachment,
                            AttachmentId = fromJob.AttachmentId,
                            OrganizationUnitId = backOu.Id,

                            WorkflowOrganizationUnit = new WorkflowOrganizationUnit { OrganizationUnitId = step.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().Id },
                            OrganizationUnitLevel = step.OrganizationUnits.Where(o => o.Level == ouLevel.TARGET_LEVEL).FirstOrDefault().TargetLevel
                        };
                        break;
                }

                if (!backInfo.ForDistribution)
                    job.ReceptionDate = DateUtils.GetCurrentBrazilTime();

                job.StepId = step.Id;
                job.WorkflowDefinitionId = wfInfo.Id;
                // Flags follow the forwarding rule: revert and postpone from fromJob, forwarding
                // from the step.
                job.CanRevert = fromJob.CanRevert;
                job.CanForward = step.CanForward;
                job.CanPoponed = fromJob.CanPoponed;

                if (job != null)
                    cntx.Jobs.Add(job);
            }
            catch (ValidationException ve)
            {
                throw ve;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            await cntx.SaveChangesAsync();
        }

        /// <summary>
        /// Postpones by adding a fresh copy of the job named by input.ChoiceTargetId, with its due
        /// date pushed out by the postponement days. The newest job in the same instance with the
        /// same code must be Finalized. The copy keeps the original's step, definition, attachment
        /// and unit, and is saved at once.
        /// </summary>
        public async Task PosponeAsync(PosponeJob input)
        {
            var cntx = GetContext();
            var tenantId = GetCurrentTenantId();

            // input.ChoiceTargetId is matched against job ids here; Include loads Previous and
            // OrganizationUnit with the job.
            var toJob = await cntx.Jobs.Where(j => j.Id == input.ChoiceTargetId).Include(j => j.Previous).Include(j => j.OrganizationUnit).SingleOrDefaultAsync();
            var workflowInstance = await GetContext().WorkflowInstances.Where(wi => wi.Id == toJob.WorkflowInstanceID).SingleOrDefaultAsync();
            // fromJob is the newest job by Id in the instance sharing toJob's Code, which may be
            // toJob itself. For example, with jobs 5, 9 and 12 carrying that code, job 12 is
            // checked and its PosponeDaysNumberToExpire is used.
            var fromJob = await cntx.Jobs.Where(j => j.WorkflowInstanceID == workflowInstance.Id && j.Code == toJob.Code).OrderByDescending(j => j.Id).FirstOrDefaultAsync();
            if (fromJob.Status != JobStatus.Finalized)
                throw new ValidationException($"Cannot forward job {fromJob.Id} because it is not in a completed state.");
            Job job = null;

            // The switch is on the runtime type name, so only JobUser and JobOrganizationUnit are
            // copied.
            switch (toJob.GetType().Name)
            {
                case nameof(JobUser):
                    var jobUser = (JobUser)toJob;

                    // The user copy keeps the assignee and unit. Its due date is the current
                    // Brazil time plus fromJob's postponement days, cast to int, through
                    // NextWorkingDay.
                    job = new JobUser
                    {
                        Code = toJob.UsesCode,
                        UsesCode = toJob.UsesCode,
                        UsesDescription = toJob.UsesDescription,
                        TenantId = tenantId,
                        WorkflowInstance = workflowInstance,
                        WorkflowInstanceID = workflowInstance.Id,
                        Description = toJob.Description,
                        Attachment = toJob.Attachment,
                        AttachmentId = toJob.AttachmentId,
                        OrganizationUnitId = (long)toJob.OrganizationUnitId,
                        AssignedTo = (long)jobUser.AssignedTo,
                        ReceptionDate = null,
                        CanForward = toJob.CanForward,
                        CanPoponed = toJob.CanPoponed,
                        CanRevert = toJob.CanRevert,
                        CompletedAt = null,
                        ExpectedToBeCompletedOn = NextWorkingDay(
                            DateUtils.GetCurrentBrazilTime().AddDays((int)fromJob.PosponeDaysNumberToExpire),
                            1,
                            tenantId,
                            out var _,
                            out var _
                            ),
                    };
                    break;
                case nameof(JobOrganizationUnit):
                    var jobOu = (JobOrganizationUnit)toJob;

                    // The organization copy keeps the original's target unit and level.
                    job = new JobOrganizationUnit
                    {
                        Code = toJob.UsesCode,
                        UsesCode = toJob.UsesCode,
                        UsesDescription = toJob.UsesDescription,
                        TenantId = tenantId,
                        WorkflowInstance = workflowInstance,
                        WorkflowInstanceID = workflowInstance.Id,
                        Description = toJob.Description,
                        Attachment = toJob.Attachment,
                        AttachmentId = toJob.AttachmentId,
                        CanForward = toJob.CanForward,
                        CanPoponed = toJob.CanPoponed,
                        CanRevert = toJob.CanRevert,

                        WorkflowOrganizationUnit = new WorkflowOrganizationUnit { OrganizationUnitId = jobOu.WorkflowOrganizationUnit.OrganizationUnitId },
                        OrganizationUnitLevel = jobOu.OrganizationUnitLevel,
                        OrganizationUnitId = (long)toJob.OrganizationUnitId,
                        ExpectedToBeCompletedOn = NextWorkingDay(
                            DateUtils.GetCurrentBrazilTime().AddDays((int)fromJob.PosponeDaysNumberToExpire),
                            1,
                            tenantId,
                            out var _,
                            out var _
                            ),
                    };
                    break;
            }

            // These assignments run after the initializers, so the copy ends with no
            // ReceptionDate, CanRevert false, CanForward true and CanPoponed false, whatever the
            // original had.
            job.StepId = toJob.StepId;
            job.WorkflowDefinitionId = toJob.WorkflowDefinitionId;
            job.ReceptionDate = null;
            job.CanRevert = false;
            job.CanForward = true;
            job.CanPoponed = false;

            cntx.Jobs.Add(job);
            await cntx.SaveChangesAsync();
        }

        /// <summary>
        /// Lets a user claim the unassigned job of an instance. With the tenancy filter on,
        /// doAssign looks for a job with no assignee in the instance that the user may take. If it
        /// returns a row, that job's AssignedTo becomes the user, the change is saved, and the
        /// method returns true. With the filter off, cantAssign runs and the method returns false
        /// without assigning.
        /// </summary>
        public bool TryAssignFirstJobToUser(int tenantId, long userId, string instanceId)
        {
            // TOP 1 limits the result to zero or one row, so the Count == 1 test below is true
            // exactly when a row matched. The user must share the job's tenant, have an
            // OrganizationId among the definition's units, and pass dbo.CheckLevelPermission. The
            // join on child.ParentId keeps only definition units that have at least one child
            // unit.
            string doAssign = "SELECT TOP 1 jobs.Id, users.OrganizationId, users.Id FROM dbo.Jobs as jobs"
                    + " INNER JOIN dbo.WorkflowInstances AS INS ON JOBS.WorkflowInstanceID = INS.ID "
                    + " INNER JOIN dbo.WorkflowDefinitions AS DEF ON INS.WorkflowDefinitionId = DEF.Id "
                    + " INNER JOIN dbo.Users as users on users.Id = @userId "
                    + @" WHERE 
                    jobs.AssigneeId is null
                    And jobs.WorkflowInstanceID = @instanceId
                        and users.tenantId = jobs.TenantId
                       And users.OrganizationId In (SELECT ou.Id from Workflowdefinitions as WFDEF
                               	INNER JOIN WorkflowDefinitionOUs as wfou on wfou.WorkflowDefinitionId = WFDEF.Id
		                        INNER JOIN AbpOrganizationUnits as ou on ou.Id = wfou.OrganizationUnitId
                                INNER JOIN AbpOrganizationUnits as child on child.ParentId = ou.Id
                              where  WFDEF.Id = DEF.Id)
                    AND dbo.CheckLevelPermission(users.OrganizationId, users.TenantId, DEF.Id) = 1";
            string cantAssign = "SELECT TOP 100 Percent ins.id From dbo.Jobs as jobs "
                + " INNER JOIN dbo.WorkflowInstances AS INS ON JOBS.WorkflowInstanceID = INS.ID "
                + " INNER JOIN dbo.WorkflowDefinitions AS DEF ON INS.WorkflowDefinitionId = DEF.Id "
                + @" INNER JOIN dbo.Users as Users on users.Id = @userId
                    INNER JOIN dbo.AbpUserRoles as roles on roles.UserId = Users.Id
                    Where ins.Id = @instanceId
                        and jobs.AssigneeId is null
                        AND roles.RoleId = 3";

            bool retval = false;
            List<TenantOU> result = new List<TenantOU>();
            var dbContext = this.GetContext();
            var cnn = dbContext.Database.GetDbConnection();
            // The connection is opened synchronously when it is not yet open, and the command
            // joins the current EF transaction if there is one.
            if (cnn.State != ConnectionState.Open)
                cnn.Open();

            var cmd = dbContext.Database.GetDbConnection().CreateCommand();
            cmd.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            if (IsTenancyFilterEnabled)
            {
                cmd.CommandText = doAssign;
            }
            else
            {
                cmd.CommandText = cantAssign;
            }
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 600; // 10 minutes

            // The instance id is sent as NVarChar and the user id as a 32-bit Int, so the user id
            // must fit in Int32.
            cmd.Parameters.Add(new SqlParameter("@instanceId", SqlDbType.NVarChar) { Value = instanceId });
            cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.Int) { Value = userId });

            using var rdr = cmd.ExecuteReader();
            if (rdr.HasRows)
            {
                while (rdr.Read())
                {
                    if (IsTenancyFilterEnabled)
                        result.Add(new TenantOU() { jobId = rdr.GetInt64(0), ouId = rdr.GetInt64(1), UserId = rdr.GetInt64(2) });
                    else
                        result.Add(new TenantOU() { workflowinstanceId = rdr.GetString(0) });
                }
            }
            if (IsTenancyFilterEnabled)
            {
                retval = result.Count == 1;
                if (retval)
                {
                    // The job is loaded through EF and updated in the context, so the change is
                    // written by SaveChanges within the same unit of work.
                    var job = this.GetContext().Jobs.Where(j => j.Id == result.First().jobId).First();
                    job.AssignedTo = result.First().UserId;
                    this.GetContext().SaveChanges();
                }
            }

            return retval;
        }

    }

    /// <summary>
    /// Holds one row of the claim query: rows from doAssign fill jobId, ouId and UserId, and rows
    /// from cantAssign fill workflowinstanceId.
    /// </summary>
    public class TenantOU
    {
        public TenantOU()
        {
        }

        public string workflowinstanceId { get; set; }
        public long jobId { get; set; }
        public long ouId { get; set; }
        public long UserId { get; set; }
    }
}
