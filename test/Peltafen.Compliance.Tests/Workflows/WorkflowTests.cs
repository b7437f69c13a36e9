/*
 * Exercises the workflow engine through the application service and WorkflowService, using one
 * design built by DesignAsync. The design has a start unit Mesa and a target unit Legales, user
 * step A in Mesa assigned to the session user, and user step B in Legales assigned to ana. A
 * choice on A targets both B and A, and the definition is then finalized. Tests start instances
 * with Start, follow jobs through inboxes, forwarding, going back, postponing, forced closure and
 * the generated file, and check state directly through UsingDbContext.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Organizations;
using Abp.Authorization.Users;
using Abp.UI;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Workflows;
using Peltafen.Compliance.Workflows.Inbox;
using Xunit;

namespace Peltafen.Compliance.Tests.Workflows
{
    public class WorkflowTests : ComplianceTestBase
    {
        private readonly IWorkflowApplicationService _service;
        /// <summary>
        /// Unit, user, definition, step and target ids filled in by DesignAsync. Every test calls
        /// it before reading any of them.
        /// </summary>
        private long _mesa;
        private long _legales;
        private long _ana;
        private string _definitionId;
        private string _stepA;
        private string _stepB;
        /// <summary>
        /// The choice target on step A that leads to step B. It is used for forwarding, for listing
        /// target users, and for the modify and delete calls.
        /// </summary>
        private string _targetB;

        public WorkflowTests()
        {
            // Passes the test container's registrations of the db context provider and the temp
            // file cache on to StaticContainer.
            StaticContainer.Forward(LocalIocManager, typeof(IDbContextProvider<ComplianceDbContext>), typeof(ITempFileCacheManager));
            // The service takes the web host's environment, which the web host registers.
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new HostEnvironment()));
            _service = Resolve<IWorkflowApplicationService>();
        }

        /// <summary>
        /// The only environment the service gets here; every property stays null because none is
        /// set.
        /// </summary>
        internal class HostEnvironment : IWebHostEnvironment
        {
            public string WebRootPath { get; set; }

            public IFileProvider WebRootFileProvider { get; set; }

            public string ApplicationName { get; set; }

            public IFileProvider ContentRootFileProvider { get; set; }

            public string ContentRootPath { get; set; }

            public string EnvironmentName { get; set; }
        }

        private async Task DesignAsync()
        {
            var tenantId = AbpSession.TenantId;
            // ana becomes the only member of Legales and the assignee of step B.
            _ana = CreateUser("ana");
            (_mesa, _legales) = UsingDbContext(c =>
            {
                var mesa = c.OrganizationUnits.Add(new OrganizationUnit(tenantId, "Mesa") { Code = "00001" }).Entity;
                var legales = c.OrganizationUnits.Add(new OrganizationUnit(tenantId, "Legales") { Code = "00002" }).Entity;
                // This first save assigns ids to the two units, which the details row and the
                // memberships below need.
                c.SaveChanges();
                c.OrganizationUnitDetails.Add(new OrganizationUnitDetails { TenantId = tenantId, OrganizationUnitId = mesa.Id });
                c.UserOrganizationUnits.Add(new UserOrganizationUnit(tenantId, _ana, legales.Id));
                // Puts the session user in Mesa, so Mesa's jobs appear in that user's inbox.
                c.UserOrganizationUnits.Add(new UserOrganizationUnit(tenantId, AbpSession.UserId.Value, mesa.Id));
                // The single file type, read back with Single on the next line.
                c.FileTypes.Add(new FileType { TenantId = tenantId.Value, Name = "Expediente", MaxNumber = 999 });
                c.SaveChanges();
                return (mesa.Id, legales.Id);
            });
            var fileTypeId = UsingDbContext(c => c.FileTypes.Single().Id);
            _definitionId = (await _service.CreateOrUpdateWorkflow(new WorkflowDefinitionEditInput { Name = "Reclamos", Code = "REC", Description = "Reclamos de clientes", FileTypeId = fileTypeId })).Id;
            // The Mesa unit's result is kept so that the same unit can be saved again by its id at
            // the end of the design.
            var mesaUnit = await _service.AddOrganizationUnit(new WorkflowDefinitionOUEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _mesa, Level = ouLevel.START_LEVEL });
            await _service.AddOrganizationUnit(new WorkflowDefinitionOUEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _legales, Level = ouLevel.TARGET_LEVEL });
            _stepA = (await _service.CreateOrUpdateStep(new StepEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _mesa, Code = "A", Description = "Recepcion", Type = StepType.User, AssigneeID = AbpSession.UserId, CanForward = true })).Id;
            _stepB = (await _service.CreateOrUpdateStep(new StepEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _legales, Code = "B", Description = "Dictamen", Type = StepType.User, AssigneeID = _ana, CanForward = true, CanRevert = true })).Id;
            // A's choice "Enviar" gets two targets: B in Legales with ReferenceId "B", and A in
            // Mesa with ReferenceId "A". The first test later moves the "A" target onto a choice
            // of B.
            var choice = await _service.AddChoice(new ChoiceEditInput
            {
                StepId = _stepA,
                WorkflowDefinitionId = _definitionId,
                ChoiceLabel = "Enviar",
                Targets =
                {
                    new ChoiceTargetEditInput { WorkflowDefinitionId = _definitionId, WorkflowDefinitionOUId = _legales, StepId = _stepB, ReferenceId = "B" },
                    new ChoiceTargetEditInput { WorkflowDefinitionId = _definitionId, WorkflowDefinitionOUId = _mesa, StepId = _stepA, ReferenceId = "A" }
                }
            });
            // Picked by ReferenceId because the service assigns the target ids.
            _targetB = choice.Targets.Single(t => t.ReferenceId == "B").Id;
            // Passing the existing id makes this call update the Mesa unit rather than add another
            // one; its level stays START_LEVEL.
            await _service.AddOrganizationUnit(new WorkflowDefinitionOUEditInput { Id = mesaUnit.Id, WorkflowDefinitionId = _definitionId, OrganizationUnitId = _mesa, Level = ouLevel.START_LEVEL });
            // From here the definition is finalized, and the third test shows that step changes
            // are then refused.
            await _service.ApproveWorkflow(new WorkflowDefinitionApprovalEditInput { Id = _definitionId, Status = WorkflowDefinitionStatus.Finalized });
        }

        /// <summary>
        /// Starts an instance of the design at the given unit with file code "EXP-1", inside its
        /// own unit of work. Completing it saves the instance and its first job before any inbox
        /// query. If StartWorkflow throws, the unit of work is disposed without Complete and
        /// nothing is saved.
        /// </summary>
        private string Start(long organizationUnitId)
        {
            using var uow = Resolve<IUnitOfWorkManager>().Begin();
            var instanceId = Resolve<WorkflowService>().StartWorkflow(new StartWorkflow { WorkflowDefinitionId = _definitionId, InitialOrganizationUnit = organizationUnitId, FileCode = "EXP-1" });
            uow.Complete();
            return instanceId;
        }

        /// <summary>
        /// Runs an async engine call inside its own unit of work. An exception skips CompleteAsync,
        /// so the engine's changes are not saved, and the last test checks exactly that.
        /// </summary>
        private async Task InUnitOfWorkAsync(Func<WorkflowService, Task> action)
        {
            using var uow = Resolve<IUnitOfWorkManager>().Begin();
            await action(Resolve<WorkflowService>());
            await uow.CompleteAsync();
        }

        [Fact]
        public async Task A_workflow_is_started_forwarded_sent_back_and_closed()
        {
            await DesignAsync();
            var instanceId = Start(_mesa);

            // The session user belongs to Mesa, so the first job at step A is the only item in the
            // inbox.
            var inbox = await _service.GetInboxForUser(new GetInboxInput { OrganizationUnitId = _mesa });
            var first = inbox.Items.Single();
            Assert.Equal((1, "EXP-1", "A", JobStatus.Received), (inbox.TotalCount, first.WorkflowInstanceCode, first.StepCode, first.Status));
            // Exactly one inbox row for this instance is addressed to the session user, who is
            // step A's assignee.
            Assert.Equal(1, UsingDbContext(c => c.WorkflowInboxes.Count(i => i.OriginWorkflowInstanceId == instanceId && i.ToUserId == AbpSession.UserId)));

            var navigation = await _service.GetJobNavigation(first.JobId);
            // The navigation lists the targets of A's choice. The codes are sorted so that the
            // check does not depend on order, giving "A B".
            Assert.Equal(("A", "A B"), (navigation.JobStepDefinition.Code, string.Join(" ", navigation.TargetSteps.Select(s => s.Code).OrderBy(c => c))));
            await _service.TryTakeJob(new EntityDto<long>(first.JobId));
            Assert.Equal(JobStatus.Taken, UsingDbContext(c => c.Jobs.Single(j => j.Id == first.JobId).Status));

            // Forwarding through target B creates a job whose PreviousId is the first job, at step
            // B in Legales, assigned to ana as B's assignee.
            await _service.Forward(new ForwardWorkflow { JobId = first.JobId, ChoiceTargetId = _targetB });
            var second = UsingDbContext(c => c.Jobs.Single(j => j.PreviousId == first.JobId));
            Assert.Equal(("B", _legales, _ana), (second.UsesCode, second.OrganizationUnitId, second.AssignedTo));

            // A job goes back by a choice of its own step that targets the step before.
            UsingDbContext(c =>
            {
                var back = c.Choices.Add(new Choice { TenantId = AbpSession.TenantId.Value, WorkflowDefinitionId = _definitionId, OriginId = _stepB, ChoiceLabel = "Devolver" }).Entity;
                // Moving the "A" target onto the new choice "Devolver" of step B gives B a choice
                // that leads to the step before, and leaves A's choice with only the "B" target.
                c.ChoiceTargets.Single(t => t.ReferenceId == "A").ChoiceId = back.Id;
                return c.SaveChanges();
            });
            // Going back from the second job creates a job at A in Mesa, assigned to A's assignee,
            // the session user.
            await _service.Back(new BackStep { JobId = second.Id });
            var third = UsingDbContext(c => c.Jobs.Single(j => j.PreviousId == second.Id));
            Assert.Equal(("A", _mesa, AbpSession.UserId), (third.UsesCode, third.OrganizationUnitId, third.AssignedTo));

            UsingDbContext(c =>
            {
                // Adds fifteen open bundle jobs, T1 to T15, directly to the instance, so that the
                // closure below has bundles to finalize.
                c.Jobs.AddRange(Enumerable.Range(1, 15).Select(i => new JobBundleRestriction { TenantId = AbpSession.TenantId.Value, WorkflowInstanceID = instanceId, UsesCode = $"T{i}", UsesDescription = "Tramite", Status = JobStatus.Open }));
                return c.SaveChanges();
            });
            // CloseTreatedBundles is set, so the forced closure finalizes the instance and every
            // bundle job.
            await InUnitOfWorkAsync(s => s.ForceClosureAsync(new ForceClosure { InstanceId = instanceId, FinalizationReasonId = "Resuelto", CloseTreatedBundles = true }));
            Assert.Equal(WorkflowInstanceStatus.Finalized, UsingDbContext(c => c.WorkflowInstances.Single().Status));
            Assert.All(UsingDbContext(c => c.Jobs.OfType<JobBundleRestriction>().ToList()), b => Assert.Equal(JobStatus.Finalized, b.Status));
            // Only the first job is listed among Mesa's closed jobs within the last day.
            var closed = await _service.GetClosedJobs(new ClosedJobListInput { OrganizationUnitId = _mesa, CountDaysBeforeDate = 1 });
            Assert.Equal(first.JobId, closed.Single().JobId);

            // The service renders the instance's file to a PDF in the temp file cache; the PDF is
            // read back through its token.
            var file = await _service.GetWorkflowFile(instanceId);
            var sheet = new iTextSharp.text.pdf.PdfReader(Resolve<ITempFileCacheManager>().GetFile(file.Pdf.FileToken));
            // Page content is decoded as Latin-1 so that its text operators can be searched as a
            // string.
            var firstPage = Encoding.Latin1.GetString(sheet.GetPageContent(1));
            // Each bundle's row holds its own dispatch phrase only; every page counts them all.
            Assert.Equal((3, 2), (sheet.NumberOfPages, firstPage.Split("(Tarefa T1 -").Length - 1));
            // The first page carries the page counter for page one of three.
            Assert.Contains("1 de 3)", firstPage);
            // The same file, returned as bytes; its name is the file code plus ".pdf".
            var pdf = await _service.GetWorkflowFileAsPdf(instanceId);
            Assert.Equal("EXP-1.pdf", pdf.FileName);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.FileContent, 0, 4));
        }

        [Fact]
        public async Task A_definition_is_listed_read_approved_and_its_parts_deleted()
        {
            await DesignAsync();
            // The search text "recl" finds the one approved definition, whose code is REC.
            var approved = await _service.QueryApprovedWorkflows("recl");
            var edit = await _service.GetWorkflowForEdit(_definitionId);
            var step = await _service.GetStepForEdit(_stepA);
            // The edit view lists both units and starts at step A, and step A has the single
            // choice "Enviar".
            Assert.Equal(("REC", 2, "A", "Enviar"), (approved.Single().Code, edit.OrganizationUnits.Count, edit.FirstStep.Code, step.Choices.Single().ChoiceLabel));
            Assert.Equal(2, (await _service.GetWorkflowsForUIList(new WorkflowDefinitionListInput())).Items.Single().Steps.Count);
            // Units that already belong to the definition are not offered again.
            Assert.DoesNotContain(await _service.GetAvailableOrganizationUnits(_definitionId), u => u.Id == _mesa || u.Id == _legales);

            await _service.SetInitialStep(new SetInitialStepEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _legales, Id = _stepB });
            Assert.Equal("B", (await _service.GetWorkflowForEdit(_definitionId)).FirstStep.Code);
            var choiceId = step.Choices.Single().Id;
            // The choice and its target are matched by id: the label becomes "Derivar" and the
            // target's ReferenceId becomes "B2".
            await _service.ModifyChoice(new ChoiceEditInput { Id = choiceId, StepId = _stepA, WorkflowDefinitionId = _definitionId, ChoiceLabel = "Derivar", Targets = { new ChoiceTargetEditInput { Id = _targetB, WorkflowDefinitionId = _definitionId, WorkflowDefinitionOUId = _legales, StepId = _stepB, ReferenceId = "B2" } } });
            Assert.Equal(("Derivar", "B2"), UsingDbContext(c => (c.Choices.Single().ChoiceLabel, c.ChoiceTargets.Single(t => t.Id == _targetB).ReferenceId)));

            // Deleting target B leaves only the "A" target.
            await _service.DeleteChoiceTarget(new EntityDto<string>(_targetB));
            Assert.Equal(1, UsingDbContext(c => c.ChoiceTargets.Count()));
            // Deleting the choice also removes its remaining target, and deleting step B leaves
            // only A; the next check counts zero choices and zero targets.
            await _service.DeleteChoice(new EntityDto<string>(choiceId));
            await _service.DeleteStep(new EntityDto<string>(_stepB));
            Assert.Equal((0, 0, "A"), UsingDbContext(c => (c.Choices.Count(), c.ChoiceTargets.Count(), c.Steps.Single().Code)));
            var mesaUnit = UsingDbContext(c => c.WorkflowDefinitionOUs.Single(o => o.OrganizationUnitId == _mesa).Id);
            // Deleting Mesa's unit also removes its step A, leaving no steps and only the Legales
            // unit.
            await _service.DeleteOrganizationUnit(new EntityDto<string>(mesaUnit));
            Assert.Equal((0, 1), UsingDbContext(c => (c.Steps.Count(), c.WorkflowDefinitionOUs.Count())));
            // Deleting the definition also removes its remaining unit.
            await _service.DeleteWorkflowDefinition(new EntityDto<string>(_definitionId));
            Assert.Equal(0, UsingDbContext(c => c.WorkflowDefinitions.Count() + c.WorkflowDefinitionOUs.Count()));
        }

        [Fact]
        public async Task A_finalized_definition_refuses_step_changes()
        {
            await DesignAsync();

            // Assert.ThrowsAsync<Exception> passes only when the thrown type is exactly Exception,
            // not a subclass.
            var error = await Assert.ThrowsAsync<Exception>(() => _service.CreateOrUpdateStep(new StepEditInput { WorkflowDefinitionId = _definitionId, OrganizationUnitId = _mesa, Code = "C" }));

            Assert.Equal("The workflow is finalized; its steps can no longer be changed.", error.Message);
        }

        [Fact]
        public async Task A_job_is_read_assigned_prioritized_and_postponed_from_the_inboxes()
        {
            await DesignAsync();
            Start(_mesa);
            var job = (await _service.GetInboxForUser(new GetInboxInput { OrganizationUnitId = _mesa })).Items.Single();

            Assert.Equal("Recepcion", (await _service.GetJobStepInfo(job.JobId)).Description);
            // The user inbox offers a single event type to filter on, with value "1".
            Assert.Equal("1", (await _service.GetAvailableEventTypesForFilteringUserInbox(_mesa)).Single().Value);
            Assert.Equal("Received", (await _service.GetAvailableEventTypesForFilteringLeaderInbox(_mesa)).Single().Name);
            Assert.Equal("ana", (await _service.GetOrganizationUnitUserList(_legales)).Single().UserName);
            // The users offered for target B are those of Legales, which is only ana.
            var targetUsers = await _service.GetChoiceTargetOUUsers(_targetB, _legales);
            Assert.Equal(("Legales", "ana"), (targetUsers.OUName, targetUsers.Users.Single().UserName));

            await _service.AssignJobToUser(new JobUserAssignInput { JobId = job.JobId, UserId = _ana, UserName = "ana" });
            await _service.SetPriority(new JobSetPriorityInput { JobId = job.JobId, Priority = Processes.PriorityType.Urgent });
            // The leader inbox, filtered to ana, shows the job with its new priority and assignee.
            var leaderInbox = await _service.GetInboxForLeader(new GetInboxForLeaderInput { OrganizationUnitId = _mesa, UserId = _ana });
            Assert.Equal((Processes.PriorityType.Urgent, (long?)_ana), (leaderInbox.Items.Single().Priority, leaderInbox.Items.Single().AssignedTo));
            // The job was assigned but never taken, so filtering the inbox by Taken returns
            // nothing.
            Assert.Empty((await _service.GetInboxForUser(new GetInboxInput { OrganizationUnitId = _mesa, EventType = (int)JobStatus.Taken })).Items);

            var until = DateTime.Today.AddDays(3);
            await _service.Pospone(new PosponeJob { JobId = job.JobId, PostponedUntil = until });
            // The newest job by id carries the Postponed status, the date, step A and the assignee
            // ana. Postponing adds a job rather than changing the original.
            var copy = UsingDbContext(c => c.Jobs.OrderByDescending(j => j.Id).First());
            Assert.Equal((JobStatus.Postponed, until, "A", (long?)_ana), (copy.Status, copy.PostponedUntil.Value, copy.UsesCode, copy.AssignedTo));
        }

        [Fact]
        public async Task Only_the_assignee_or_a_leader_of_the_unit_takes_or_assigns_a_job()
        {
            await DesignAsync();
            Start(_mesa);
            var job = (await _service.GetInboxForUser(new GetInboxInput { OrganizationUnitId = _mesa })).Items.Single();
            var adminId = AbpSession.UserId;
            // With no user in the session, taking the job fails authorization before any ownership
            // check.
            AbpSession.UserId = null;
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => _service.TryTakeJob(new EntityDto<long>(job.JobId)));
            AbpSession.UserId = _ana;

            // ana is neither the job's assignee (step A is assigned to the session user) nor a
            // leader, so both taking and assigning are refused.
            var error = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.TryTakeJob(new EntityDto<long>(job.JobId)));
            Assert.Equal("You are not allowed to do this.", error.Message);
            var assign = new JobUserAssignInput { JobId = job.JobId, UserId = _ana, UserName = "ana" };
            Assert.Equal("You are not allowed to do this.", (await Assert.ThrowsAsync<UserFriendlyException>(() => _service.AssignJobToUser(assign))).Message);
            // The refused assignment left the job with its original assignee.
            Assert.Equal(adminId, UsingDbContext(c => c.Jobs.Single().AssignedTo));

            UsingDbContext(c =>
            {
                // Gives ana the tenant's Leader role and makes ana a leader member of Mesa; after
                // this, both calls succeed.
                c.UserRoles.Add(new Abp.Authorization.Users.UserRole(AbpSession.TenantId, _ana, c.Roles.Single(r => r.TenantId == AbpSession.TenantId && r.Name == "Leader").Id));
                c.UserOrganizationUnits.Add(new UserOrganizationUnit(AbpSession.TenantId, _ana, _mesa) { IsLeader = true });
                return c.SaveChanges();
            });
            await _service.TryTakeJob(new EntityDto<long>(job.JobId));
            await _service.AssignJobToUser(assign);
            // HasFlag is used because the status may hold Taken together with other flags.
            Assert.Equal((true, (long?)_ana), UsingDbContext(c => (c.Jobs.Single().Status.HasFlag(JobStatus.Taken), c.Jobs.Single().AssignedTo)));
        }

        [Fact]
        public async Task The_engine_refuses_a_start_out_of_the_start_units_going_back_from_the_first_job_and_closing_with_an_open_job()
        {
            await DesignAsync();

            // Legales is not a start unit, so Start throws and its unit of work saves nothing.
            Assert.Contains("not the same of the start", Assert.Throws<ValidationException>(() => Start(_legales)).Message);
            var instanceId = Start(_mesa);
            var job = (await _service.GetInboxForUser(new GetInboxInput { OrganizationUnitId = _mesa })).Items.Single();
            // The first job of an instance has no previous job to go back to.
            Assert.Equal("Cannot go back a job without a previous", (await Assert.ThrowsAsync<ValidationException>(() => _service.Back(new BackStep { JobId = job.JobId }))).Message);

            // A target in the unit of an earlier job of a step that has no job yet is not offered.
            UsingDbContext(c => c.ChoiceTargets.Add(new ChoiceTarget { TenantId = AbpSession.TenantId.Value, ChoiceId = c.Choices.Single().Id, WorkflowDefinitionId = _definitionId, StepId = _stepB, JobOrganizationUnitId = _legales, ReferenceId = "B" }).Context.SaveChanges());
            // Navigation still offers only the original two targets.
            Assert.Equal(2, (await _service.GetJobNavigation(job.JobId)).TargetSteps.Count);
            // Without CloseTreatedBundles, the closure fails while the first job is open. The
            // message ends with that job's step code, and the unit of work is not completed.
            var closure = await Assert.ThrowsAsync<ValidationException>(() => InUnitOfWorkAsync(s => s.ForceClosureAsync(new ForceClosure { InstanceId = instanceId })));
            Assert.EndsWith(": A", closure.Message);
            Assert.Equal(WorkflowInstanceStatus.Open, UsingDbContext(c => c.WorkflowInstances.Single().Status));
        }
    }
}
