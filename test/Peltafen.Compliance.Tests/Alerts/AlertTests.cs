/*
 * Tests rule configurations, rule schedules, alert generation, the non-compliance audit and the
 * alert report through IRulesParametrizationApplicationService against the test database. Helpers
 * seed a customer with a nationality, a finalized workflow whose start unit holds the session
 * user, and a configuration with one nationality rule per value plus a manual schedule. Each test
 * then launches a background job and runs it in-process with RunWaitingJobAsync. Results are read
 * straight from the DbContext: alerts, rule execution logs, workflow instances and the system log,
 * where generation records its failures instead of throwing them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.EntityFrameworkCore;
using Abp.Authorization.Users;
using Abp.Organizations;
using Abp.Reflection;
using Abp.Runtime.Session;
using Abp.UI;
using Castle.MicroKernel.Registration;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Alerts;
using Peltafen.Compliance.Alerts.Operational;
using Peltafen.Compliance.Alerts.Parametrization;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.OrganizationUnitEx;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.CatIndicadorSensible;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Workflows;
using Xunit;

namespace Peltafen.Compliance.Tests.Alerts
{
    public class AlertTests : ComplianceTestBase
    {
        private readonly int _tenantId;
        private readonly IRulesParametrizationApplicationService _service;

        public AlertTests()
        {
            _tenantId = AbpSession.GetTenantId();
            _service = Resolve<IRulesParametrizationApplicationService>();
            // Forwards to StaticContainer the types that the job path needs. It also registers the
            // workflow tests' host environment, so that IWebHostEnvironment resolves in the test
            // container.
            StaticContainer.Forward(LocalIocManager, typeof(TaskStatusService), typeof(IBackgroundJobManager), typeof(ITypeFinder), typeof(TenantManager),
                typeof(IRecurringBackgroundWorkerManager), typeof(CatIndicadorSensibleAppService), typeof(IDbContextProvider<ComplianceDbContext>), typeof(ISettingManager));
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new Tests.Workflows.WorkflowTests.HostEnvironment()));
        }

        private long AddCustomer(string nationality)
        {
            // Saved in three steps because each row needs the Id of the one before: the customer
            // points at the person, and the corporate structure links that person to the customer.
            // The business name, Cliente plus the nationality, is the text the report test looks
            // for.
            return UsingDbContext(c =>
            {
                var person = c.Persons.Add(new Person { TenantId = _tenantId, TipoPersonaId = 1, Nationality = nationality }).Entity;
                c.SaveChanges();
                var customer = c.Customers.Add(new Customer { TenantId = _tenantId, PersonId = person.Id, BusinessName = "Cliente " + nationality }).Entity;
                c.SaveChanges();
                c.CorporateStructure.Add(new CorporateStructure { TenantId = _tenantId, PersonId = person.Id, EmpresaPersonaId = customer.Id });
                c.SaveChanges();
                return customer.Id;
            });
        }

        /// <summary>
        /// A workflow that starts in a unit of the admin; without a file type it cannot start.
        /// </summary>
        private async Task<string> CreateWorkflowAsync(bool withFileType)
        {
            var workflows = Resolve<IWorkflowApplicationService>();
            // The unit and the file type are saved first, because the unit details and the session
            // user's membership need the unit's Id. The file type is attached to the workflow only
            // when withFileType is set.
            var (unitId, fileTypeId) = UsingDbContext(c =>
            {
                var unit = c.OrganizationUnits.Add(new OrganizationUnit(_tenantId, "Cumplimiento") { Code = "00001" }).Entity;
                var fileType = c.FileTypes.Add(new FileType { TenantId = _tenantId, Name = "Alerta", MaxNumber = 999 }).Entity;
                c.SaveChanges();
                c.OrganizationUnitDetails.Add(new OrganizationUnitDetails { TenantId = _tenantId, OrganizationUnitId = unit.Id });
                c.UserOrganizationUnits.Add(new UserOrganizationUnit(_tenantId, AbpSession.UserId.Value, unit.Id));
                c.SaveChanges();
                return (unit.Id, fileType.Id);
            });
            var id = (await workflows.CreateOrUpdateWorkflow(new WorkflowDefinitionEditInput { Name = "Revision", Code = "REV", Description = "Revision de alertas", FileTypeId = withFileType ? fileTypeId : null })).Id;
            var start = new WorkflowDefinitionOUEditInput { WorkflowDefinitionId = id, OrganizationUnitId = unitId, Level = ouLevel.START_LEVEL };
            // The returned Id is copied into start, so the second AddOrganizationUnit call below
            // sends the same start unit again, this time with its Id, after the user step exists.
            start.Id = (await workflows.AddOrganizationUnit(start)).Id;
            await workflows.CreateOrUpdateStep(new StepEditInput { WorkflowDefinitionId = id, OrganizationUnitId = unitId, Code = "A", Description = "Analisis", Type = StepType.User, AssigneeID = AbpSession.UserId });
            await workflows.AddOrganizationUnit(start);
            await workflows.ApproveWorkflow(new WorkflowDefinitionApprovalEditInput { Id = id, Status = WorkflowDefinitionStatus.Finalized });
            // Configurations refer to a workflow by its code, so the code is returned rather than
            // the Id.
            return "REV";
        }

        /// <summary>
        /// A configuration running rules on the person's nationality, on a schedule of its own.
        /// </summary>
        private async Task<(long ConfigurationId, long ScheduleId)> CreateConfigurationAsync(bool approve, string workflow, params string[] nationalities)
        {
            // Every configuration is named Nacionalidad and requires approval; the schedule below
            // and the logged messages refer to it by that name.
            await _service.CreateOrUpdateRuleConfiguration(new RuleConfigurationEditInput
            {
                Name = "Nacionalidad",
                AprobacionObligatoria = true,
                IsEnabled = true,
                WorkflowDefinitions = workflow == null ? new string[0] : new[] { workflow }
            });
            var configurationId = UsingDbContext(c =>
            {
                // Single holds because each test creates one configuration. Each rule is saved
                // before its RulePerRole so that rule.Id is set. A rule matches a person whose
                // Nationality equals its value, so Argentina and Chile give two rules and two
                // execution logs per customer.
                var configuration = c.RuleConfigurations.Single();
                foreach (var nationality in nationalities)
                {
                    var rule = c.Rules.Add(new Rule { TenantId = _tenantId, Name = "Nacionalidad " + nationality, Conditions = { new RuleCondition { DataSet = "Person", Column = "Nationality", Value = nationality } } }).Entity;
                    c.SaveChanges();
                    c.RulesPerRole.Add(new RulePerRole { RuleConfigurationId = configuration.Id, RuleId = rule.Id });
                }

                c.SaveChanges();
                return configuration.Id;
            });
            // When left unapproved, the configuration is refused by generation, as the unapproved
            // test shows.
            if (approve)
            {
                await _service.ApproveRuleConfiguration(new EntityDto<long>(configurationId));
            }

            // A schedule with no cron expression, linked to the configuration by its name.
            await _service.CreateOrUpdateRuleSchedule(new RuleScheduleConfigurationEditInput { Name = "Manual", RuleConfigurations = new[] { "Nacionalidad" } });
            return (configurationId, UsingDbContext(c => c.RuleScheduleConfigurations.Single().Id));
        }

        private async Task RunWaitingJobAsync<TJob>() where TJob : class, IAsyncBackgroundJob<Compliance.Agent.JobArgs>
        {
            // Exactly one waiting job of type TJob must exist. It is deleted after it runs, so a
            // second launch in the same test, as in the disabled test, is again the only waiting
            // job.
            var job = Assert.Single(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100), j => Type.GetType(j.JobType) == typeof(TJob));
            await Resolve<TJob>().ExecuteAsync(JsonConvert.DeserializeObject<Compliance.Agent.JobArgs>(job.JobArgs));
            await Resolve<IBackgroundJobStore>().DeleteAsync(job);
        }

        private async Task GenerateAlertsAsync(long scheduleId)
        {
            // Launching only enqueues the job; it runs here, in-process.
            await _service.LaunchAlertGenerationBackgroundJob(new EntityDto<long>(scheduleId));
            await RunWaitingJobAsync<AlertGenerationJob>();
        }

        [Fact]
        public async Task A_rule_configuration_is_kept_with_its_approvers_and_workflows_approved_disabled_deleted_and_recovered()
        {
            var analyst = CreateUser("analista");
            // The second responsible id, 9999, does not come back on edit, so only ids of existing
            // users are kept.
            await _service.CreateOrUpdateRuleConfiguration(new RuleConfigurationEditInput { Name = "Documentos 90%", IsEnabled = true, AprobacionObligatoria = true, AprobadoresUser = new[] { analyst }, ResponsableAnalistaIncumplimientoUser = new[] { analyst, 9999L } });
            var id = UsingDbContext(c => c.RuleConfigurations.Single().Id);

            var edit = await _service.GetRuleConfigurationForEdit(new EntityDto<long>(id));
            Assert.Equal(new[] { analyst }, edit.AprobadoresUser);
            Assert.Equal(new[] { analyst }, edit.ResponsableAnalistaIncumplimientoUser);

            // An update that omits the approvers clears them.
            await _service.CreateOrUpdateRuleConfiguration(new RuleConfigurationEditInput { Id = id, Name = "Documentos 90%", IsEnabled = true });
            Assert.Empty((await _service.GetRuleConfigurationForEdit(new EntityDto<long>(id))).AprobadoresUser);

            await _service.ApproveRuleConfiguration(new EntityDto<long>(id));
            // Disabling keeps the approval: the listed row is approved but not enabled.
            await _service.DisableRuleConfiguration(new EntityDto<long>(id));
            var listed = Assert.Single((await _service.GetRuleConfigurations(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { Name = "90%" })).Items);
            Assert.True(listed.IsApproved);
            Assert.False(listed.IsEnabled);

            // Deletion is soft. The row is hidden from a plain listing, appears with IsDeleted
            // when ShowDeletedItems is set, and comes back after recovery.
            await _service.DeleteRuleConfiguration(new EntityDto<long>(id));
            Assert.Empty((await _service.GetRuleConfigurations(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items);
            Assert.True(Assert.Single((await _service.GetRuleConfigurations(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { ShowDeletedItems = true })).Items).IsDeleted);
            await _service.RecoverRuleConfiguration(new EntityDto<long>(id));
            Assert.Single((await _service.GetRuleConfigurations(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items);
        }

        [Fact]
        public async Task A_rule_schedule_links_its_rules_gets_its_recurring_job_and_is_deleted_and_recovered_but_one_run_all_at_once_cannot_recur()
        {
            await _service.CreateOrUpdateRuleConfiguration(new RuleConfigurationEditInput { Name = "Nacionalidad", IsEnabled = true });
            // A schedule with a cron expression gets a recurring job, whose id is stored in JobId.
            await _service.CreateOrUpdateRuleSchedule(new RuleScheduleConfigurationEditInput { Name = "Diaria", Schedule = "0 3 * * *", RuleConfigurations = new[] { "Nacionalidad" } });
            var id = UsingDbContext(c => c.RuleScheduleConfigurations.Single().Id);

            Assert.Equal("Nacionalidad", Assert.Single((await _service.GetRuleScheduleForEdit(new EntityDto<long>(id))).RuleConfigurations).Name);
            Assert.NotNull(UsingDbContext(c => c.RuleScheduleConfigurations.Single().JobId));
            Assert.Equal("0 3 * * *", Assert.Single((await _service.GetRuleSchedules(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { Name = "Diaria" })).Items).Schedule);

            // Deleting hides the schedule and pauses it rather than removing its row.
            await _service.DeleteRuleSchedule(new EntityDto<long>(id));
            Assert.Empty((await _service.GetRuleSchedules(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items);
            Assert.Equal(StatusOptions.Paused, UsingDbContext(c => c.RuleScheduleConfigurations.Single().Status));
            await _service.RecoverRuleSchedule(new EntityDto<long>(id));
            Assert.Single((await _service.GetRuleSchedules(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items);

            // A second schedule of ExecutionType AllAtOnce that also has a cron expression is
            // refused with the message MD00001.
            var refused = await Assert.ThrowsAsync<ValidationException>(() => _service.CreateOrUpdateRuleSchedule(new RuleScheduleConfigurationEditInput { Name = "Todo", Schedule = "0 4 * * *", ExecutionType = ExecutionOptions.AllAtOnce, RuleConfigurations = new[] { "Nacionalidad" } }));
            Assert.Equal("MD00001", refused.Message);
        }

        [Fact]
        public async Task Alert_generation_stores_the_alert_of_a_matching_rule_starts_its_workflow_and_logs_the_rule_that_did_not_match()
        {
            var customerId = AddCustomer("Argentina");
            // One customer is run against rules for Argentina and Chile. The expected result is
            // one alert for the Argentina rule and one execution log per rule, with Matched true
            // and false.
            var (configurationId, scheduleId) = await CreateConfigurationAsync(true, await CreateWorkflowAsync(true), "Argentina", "Chile");

            await GenerateAlertsAsync(scheduleId);

            var alert = UsingDbContext(c => c.Alerts.Single());
            Assert.True(alert.IsViolation);
            Assert.Equal(("Nacionalidad Argentina", customerId, configurationId), (alert.RuleName, alert.CustomerId.Value, alert.RuleConfigurationId.Value));
            Assert.Equal(alert.WorkflowInstanceId, UsingDbContext(c => c.WorkflowInstances.Single().Id));
            var logs = UsingDbContext(c => c.RuleExecutionLogs.OrderBy(l => l.RuleName).Select(l => new { l.RuleName, l.Matched }).ToList());
            Assert.Equal(new[] { ("Nacionalidad Argentina", true), ("Nacionalidad Chile", false) }, logs.Select(l => (l.RuleName, l.Matched)));
            // A successful run leaves a single system log, of type M_Alerta.
            Assert.Equal("M_Alerta", UsingDbContext(c => c.AlertSystemLogs.Single().Type));
        }

        [Fact]
        public async Task Alert_generation_starts_a_workflow_for_each_matching_customer_and_processes_every_customer()
        {
            // Three customers times two rules gives the 6 execution logs, and each customer gets
            // one alert with a workflow instance of its own. Customer ids rise in creation order,
            // so alerts ordered by CustomerId line up with this array.
            var customers = new[] { AddCustomer("Argentina"), AddCustomer("Argentina"), AddCustomer("Argentina") };
            var (_, scheduleId) = await CreateConfigurationAsync(true, await CreateWorkflowAsync(true), "Argentina", "Chile");

            await GenerateAlertsAsync(scheduleId);

            var alerts = UsingDbContext(c => c.Alerts.OrderBy(a => a.CustomerId).ToList());
            Assert.Equal(customers, alerts.Select(a => a.CustomerId.Value));
            Assert.Equal(UsingDbContext(c => c.WorkflowInstances.Select(i => i.Id).OrderBy(i => i).ToList()), alerts.Select(a => a.WorkflowInstanceId).OrderBy(i => i));
            Assert.Equal(3, alerts.Select(a => a.WorkflowInstanceId).Distinct().Count());
            Assert.Equal(6, UsingDbContext(c => c.RuleExecutionLogs.Count()));
        }

        [Fact]
        public async Task Alert_generation_of_an_unapproved_configuration_stores_no_alert_and_logs_why()
        {
            AddCustomer("Argentina");
            // The configuration is created without approval and without a workflow. The refusal is
            // logged as a UserFriendlyException that names the configuration, instead of being
            // thrown.
            var (_, scheduleId) = await CreateConfigurationAsync(false, null, "Argentina");

            await GenerateAlertsAsync(scheduleId);

            Assert.False(UsingDbContext(c => c.Alerts.Any()));
            var log = UsingDbContext(c => c.AlertSystemLogs.Single());
            Assert.Equal(("UserFriendlyException", "The rule configuration Nacionalidad needs approval."), (log.Type, log.Message));
        }

        [Fact]
        public async Task Alert_generation_of_a_disabled_configuration_stores_no_alert_until_it_is_enabled_again()
        {
            AddCustomer("Argentina");
            var (configurationId, scheduleId) = await CreateConfigurationAsync(true, null, "Argentina");
            await _service.DisableRuleConfiguration(new EntityDto<long>(configurationId));

            await GenerateAlertsAsync(scheduleId);

            Assert.False(UsingDbContext(c => c.Alerts.Any()));
            Assert.Equal("The rule configuration Nacionalidad is disabled.", UsingDbContext(c => c.AlertSystemLogs.Single()).Message);
            // Re-enables the configuration through an update. Generation refuses unapproved
            // configurations, so the violation stored by the second run shows that the update kept
            // the earlier approval. The first job was deleted, so the second launch is again the
            // only waiting job.
            await _service.CreateOrUpdateRuleConfiguration(new RuleConfigurationEditInput { Id = configurationId, Name = "Nacionalidad", AprobacionObligatoria = true, IsEnabled = true });
            await GenerateAlertsAsync(scheduleId);
            Assert.True(UsingDbContext(c => c.Alerts.Single()).IsViolation);
        }

        [Fact]
        public async Task Alert_generation_of_an_unknown_configuration_logs_it()
        {
            // No configuration is created in this test, so the job is launched for one that does
            // not exist. It must log a UserFriendlyException rather than throw, or
            // RunWaitingJobAsync would fail.
            Resolve<AlertGenerationJobLauncher>().LaunchBackgroundJob(_tenantId, AbpSession.GetUserId(), null, 999);

            await RunWaitingJobAsync<AlertGenerationJob>();

            Assert.Equal("UserFriendlyException", UsingDbContext(c => c.AlertSystemLogs.Single()).Type);
        }

        [Fact]
        public async Task Alert_generation_on_a_customer_no_rule_matches_stores_an_alert_without_violation()
        {
            // A Uruguay customer run against an Argentina rule still gets an alert, marked as no
            // violation, and one unmatched execution log.
            AddCustomer("Uruguay");
            var (_, scheduleId) = await CreateConfigurationAsync(true, null, "Argentina");

            await GenerateAlertsAsync(scheduleId);

            Assert.False(UsingDbContext(c => c.Alerts.Single()).IsViolation);
            Assert.False(UsingDbContext(c => c.RuleExecutionLogs.Single()).Matched);
        }

        [Fact]
        public async Task Alert_generation_keeps_the_alert_whose_workflow_cannot_start()
        {
            AddCustomer("Argentina");
            // The workflow has no file type, so it cannot start; the alert is still stored, with a
            // null WorkflowInstanceId.
            var (_, scheduleId) = await CreateConfigurationAsync(true, await CreateWorkflowAsync(false), "Argentina");

            await GenerateAlertsAsync(scheduleId);

            var alert = UsingDbContext(c => c.Alerts.Single());
            Assert.True(alert.IsViolation);
            Assert.Null(alert.WorkflowInstanceId);
            Assert.False(UsingDbContext(c => c.WorkflowInstances.Any()));
        }

        [Fact]
        public async Task The_non_compliance_audit_of_a_90_percent_rule_logs_its_indicator_and_its_unattended_violations_and_the_worker_launches_it_daily()
        {
            AddCustomer("Argentina");
            var (configurationId, scheduleId) = await CreateConfigurationAsync(true, null, "Argentina");
            await GenerateAlertsAsync(scheduleId);
            // Points the configuration's RuleId at a new rule after the first run has stored its
            // alert and before the audit is launched.
            UsingDbContext(c =>
            {
                var rule = c.Rules.Add(new Rule { TenantId = _tenantId, Name = "Documentos 90% vencidos" }).Entity;
                c.SaveChanges();
                c.RuleConfigurations.Single().RuleId = rule.Id;
                return c.SaveChanges();
            });

            await _service.LaunchAuditoriaIncumplimiento(new EntityDto<long>(configurationId));
            await RunWaitingJobAsync<AuditoriaIncumplimientoJob>();

            // Logs from the generation run are filtered out. Ordered by Type, the audit entry
            // names the unattended alert's rule with today's date, and the indicator entry gives
            // Nacionalidad with 1, matching the one stored alert.
            var logs = UsingDbContext(c => c.AlertSystemLogs.Where(l => l.Origin != "AlertGenerationJob").OrderBy(l => l.Type).Select(l => new { l.Type, l.Message }).ToList());
            Assert.Equal(new[] { ("AuditoriaIncumplimiento", $"Nacionalidad Argentina ({DateTime.Today:yyyy-MM-dd})"), ("IndicadorSensible", "Nacionalidad: 1") }, logs.Select(l => (l.Type, l.Message)));

            LocalIocManager.Register<AuditoriaIncumplimientoWorker<Tenant, User>>();
            var worker = Resolve<AuditoriaIncumplimientoWorker<Tenant, User>>();
            // DoWork is non-public, so it is invoked by reflection. The audit job found waiting
            // afterwards comes from the worker, because RunWaitingJobAsync deleted the first one.
            worker.GetType().GetMethod("DoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(worker, null);
            Assert.Contains(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100), j => Type.GetType(j.JobType) == typeof(AuditoriaIncumplimientoJob));
        }

        [Fact]
        public async Task The_alert_report_is_a_pdf_of_the_alert_its_customer_and_its_documents_and_an_unknown_alert_has_none()
        {
            AddCustomer("Argentina");
            var (_, scheduleId) = await CreateConfigurationAsync(true, await CreateWorkflowAsync(true), "Argentina");
            await GenerateAlertsAsync(scheduleId);
            var alertId = UsingDbContext(c =>
            {
                var alert = c.Alerts.Single();
                // Attaches a file to the alert's workflow instance so that the report has a
                // document to list.
                c.FileAttachments.Add(new FileAttachment { WorkflowInstanceId = alert.WorkflowInstanceId, FileName = "contrato.pdf" });
                c.SaveChanges();
                return alert.Id;
            });

            var file = await _service.GetAlertReport(new EntityDto<long>(alertId));

            // The report is read back from the temporary file cache by its token.
            var reader = new PdfReader(Resolve<ITempFileCacheManager>().GetFile(file.FileToken));
            Assert.Equal(2, reader.NumberOfPages);
            // Page content streams hold text as literal strings in parentheses, hence the brackets
            // in the searches. Latin1 keeps each byte as one character.
            var first = Encoding.Latin1.GetString(reader.GetPageContent(1));
            Assert.Contains("(Nacionalidad Argentina)", first);
            // N occurrences split the content into N+1 parts, so 3 parts means the customer name
            // appears twice on the first page.
            Assert.Equal(2, first.Split("(Cliente Argentina)").Length - 1);
            Assert.Contains("(contrato.pdf)", Encoding.Latin1.GetString(reader.GetPageContent(2)));
            // alertId + 1 follows the only alert's id, so no alert has it.
            var refused = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.GetAlertReport(new EntityDto<long>(alertId + 1)));
            Assert.Equal("El registro no existe.", refused.Message);
        }
    }
}
