/*
 * Covers the risk-matrix application service and the background jobs that score people with a
 * matrix. Every scoring test builds the same three-concept matrix through CreateMatrixAsync: age
 * ranges plus nationality values, added up into a risk level. CreateBatchConfigAsync ties a batch
 * configuration to that matrix. Launching a batch only queues a job in the background job store.
 * WaitingJobAsync takes that single queued job and EvaluateAsync runs the entity job directly, so
 * each test decides when scoring happens. The constructor exposes the job's dependencies, every
 * concept function and every segmented info service through StaticContainer, so code running
 * outside the test's resolution can reach them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Reflection;
using Abp.Runtime.Session;
using Abp.UI;
using Castle.MicroKernel.Registration;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Rules;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.People;
using Peltafen.Compliance.RiskMatrix;
using Peltafen.Compliance.RiskMatrix.Dashboard;
using Peltafen.Compliance.RiskMatrix.Functions;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Xunit;

namespace Peltafen.Compliance.Tests.RiskMatrix
{
    public class RiskMatrixTests : ComplianceTestBase
    {
        private readonly int _tenantId;
        private readonly IRiskMatrixApplicationService _service;

        public RiskMatrixTests()
        {
            // The session tenant is captured once, and all seeded people and configurations belong
            // to it.
            _tenantId = AbpSession.GetTenantId();
            _service = Resolve<IRiskMatrixApplicationService>();
            // The job and assessment code resolves these services through StaticContainer, so the
            // test container's instances are forwarded there before any job runs.
            StaticContainer.Forward(LocalIocManager, typeof(TaskStatusService), typeof(IBackgroundJobManager), typeof(ITypeFinder), typeof(TenantManager),
                typeof(RiskAssessmentService), typeof(IDataLookupService), typeof(IRiskMatrixConceptFunctionManager), typeof(DataServices),
                typeof(IUnitOfWorkManager), typeof(IRepository<DynamicFormConfig, long>));
            // Forwards every registered concept function and segmented info service, so concepts
            // like "age" and data sets like "Person" can be resolved while scoring.
            StaticContainer.ForwardAll<IRiskMatrixConceptFunction>(LocalIocManager);
            StaticContainer.ForwardAll<ISegmentedInfoService>(LocalIocManager);
        }

        private long AddPerson(int age, string nationality, int personType = 1)
        {
            return UsingDbContext(c =>
            {
                // The birth date is age years and one more day in the past, so the computed age is
                // exactly age whatever today is. For example, AddPerson(25, ...) gives 25, which
                // falls in the 18-29 range.
                var person = c.Persons.Add(new Person { TenantId = _tenantId, TipoPersonaId = personType, FechaNacimiento = DateTime.Today.AddYears(-age).AddDays(-1), Nationality = nationality }).Entity;
                c.SaveChanges();
                return person.Id;
            });
        }

        private static DataSetColumnValue Value(string id, string key, decimal igr)
        {
            // The value's IGR is its score, and the descriptor repeats it as an integer level. Key
            // and Name both carry the nationality text that the column value is matched against.
            return new DataSetColumnValue { Id = id, Igr = igr, Descriptor = { Key = key, Name = key, Level = (int)igr } };
        }

        /// <summary>
        /// Age (young 3, adult 1, elder 2) plus nationality (Argentina 1, Chile 2): low below 3, medium below 5, high.
        /// </summary>
        private async Task<long> CreateMatrixAsync(string name = "Personas")
        {
            // The matrix is looked up by name afterwards instead of being read from the call's
            // result.
            await _service.CreateOrUpdateMatrix(new MatrixConfigurationEditInput
            {
                Name = name,
                TargetEntity = MatrixTargetEntity.Person,
                Segments = new[] { "Person" },
                Concepts = new ConceptCollection
                {
                    new FunctionConcept
                    {
                        // The age ranges are 18-29, 30-64, and 65 with no upper end. An age of 10
                        // matches none of them, which the failing-batch test relies on.
                        Name = "Edad", Order = 1, Function = "age", FunctionParameters = { new FunctionParameter { Name = "age", Value = "age" } },
                        RangeItems = { new RangeConceptItem { Name = "Joven", From = 18, To = 29, Igr = 3 }, new RangeConceptItem { Name = "Adulto", From = 30, To = 64, Igr = 1 }, new RangeConceptItem { Name = "Mayor", From = 65, Igr = 2 } }
                    },
                    new DataSetColumnConcept { Name = "Nacionalidad", Order = 2, DataSet = "Person", Column = "Nationality", Values = { Value("ar", "Argentina", 1), Value("cl", "Chile", 2) } },
                    new Concept
                    {
                        Name = "Riesgo", ShortName = "R", Order = 3, ValueType = RiskAssessmentValueTypes.BadType, LambdaExp = "[Edad] + [Nacionalidad]",
                        Levels = { new ResultLevel { Name = "Bajo", From = 0, To = 3 }, new ResultLevel { Name = "Medio", From = 3, To = 5 }, new ResultLevel { Name = "Alto", From = 5, Decision = "Rechazar" } }
                    }
                }
            });
            return UsingDbContext(c => c.MatrixConfigurations.Single(m => m.Name == name).Id);
        }

        private async Task<long> CreateBatchConfigAsync(long matrixId, string name = "Mensual", RiskAssessmentMethodType method = RiskAssessmentMethodType.Normal)
        {
            // SegmentName "*" and the given method decide how the batch picks people. Normal is
            // the default, and the smart-batch test passes Smart.
            await _service.CreateOrUpdateRiskAssessmentBatchConfig(new RiskAssessmentBatchConfigEditInput { Name = name, TargetEntity = MatrixTargetEntity.Person, SegmentName = "*", MatrixConfigurationId = matrixId, Method = method });
            return UsingDbContext(c => c.RiskAssessmentBatchConfigs.Single(b => b.Name == name).Id);
        }

        private async Task<Func<Task>> WaitingJobAsync<TJob>() where TJob : class, IAsyncBackgroundJob<Compliance.Agent.JobArgs>
        {
            // Assert.Single requires exactly one waiting job of that type among the first 100,
            // which also checks that a repeated launch did not queue a second one.
            var job = Assert.Single(await Resolve<IBackgroundJobStore>().GetWaitingJobsAsync(100), j => Type.GetType(j.JobType) == typeof(TJob));
            // Returns a delegate instead of running the job, so a test can call it directly or
            // pass it to Assert.ThrowsAsync.
            return () => Resolve<TJob>().ExecuteAsync(JsonConvert.DeserializeObject<Compliance.Agent.JobArgs>(job.JobArgs));
        }

        private Task EvaluateAsync(long matrixId, long personId)
        {
            // Runs the entity job straight away, with the matrix and entity ids as strings,
            // skipping the job store.
            return Resolve<EntityRiskAssessmentAsyncBackgroundJob>().ExecuteAsync(new Compliance.Agent.JobArgs
            {
                { EntityRiskAssessmentAsyncBackgroundJob.MatrixIdArgName, matrixId.ToString() },
                { EntityRiskAssessmentAsyncBackgroundJob.EntityIdArgName, personId.ToString() }
            });
        }

        [Fact]
        public async Task A_matrix_is_kept_edited_listed_deleted_and_recovered()
        {
            var id = await CreateMatrixAsync();

            var edit = await _service.GetMatrixForEdit(new EntityDto<long>(id));
            // The concepts come back in their Order values.
            Assert.Equal(new[] { "Edad", "Nacionalidad", "Riesgo" }, edit.Concepts.Select(c => c.Name));
            Assert.Equal("age", Assert.Single(edit.Functions).Function);
            // Besides the real data sets, the designer gets a "Function" entry for function-based
            // concepts.
            Assert.Contains("Function", edit.DataSets);
            Assert.Equal(id, Assert.Single(await _service.GetMatrixForSelect(MatrixTargetEntity.Person)).Id);

            await _service.DeleteMatrix(new EntityDto<long>(id));
            // A soft-deleted matrix is left out of the default list and shown only when
            // ShowDeletedItems is set. Recovery puts it back in the default list.
            Assert.DoesNotContain(id, (await _service.GetMatrixForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items.Select(m => m.Id));
            Assert.Equal(id, Assert.Single((await _service.GetMatrixForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { ShowDeletedItems = true })).Items).Id);
            await _service.RecoverMatrix(new EntityDto<long>(id));
            Assert.Contains(id, (await _service.GetMatrixForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items.Select(m => m.Id));
        }

        [Fact]
        public async Task A_matrix_whose_concept_names_a_missing_concept_is_refused()
        {
            // The only concept takes a Function parameter naming "Edad", but the matrix has no
            // such function concept. The save is refused with that name in the message, and
            // nothing is stored.
            var input = new MatrixConfigurationEditInput { Name = "Mala", TargetEntity = MatrixTargetEntity.Person, Concepts = new ConceptCollection { new Concept { Name = "Copia", Parameters = { new ConceptParameter { Name = "source", ValueType = RiskAssessmentConceptParameterValueType.Function, Value = "Edad" } } } } };

            var refused = await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateOrUpdateMatrix(input));

            Assert.Contains("non-existing function 'Edad'", refused.Message);
            Assert.False(UsingDbContext(c => c.MatrixConfigurations.Any(m => m.Name == "Mala")));
        }

        [Fact]
        public async Task The_designer_offers_the_data_sets_their_options_and_the_functions_parameters()
        {
            var dataSets = await _service.GetDataSets(new RiskMatrixDataSetRequestInput(MatrixTargetEntity.Person, _tenantId));
            Assert.Contains("Person", dataSets.Select(d => d.Name));
            // The synthetic "Function" data set is always offered last.
            Assert.Equal("Function", dataSets.Last().Name);
            // A boolean column such as IsCustomer offers "False" and "True" as its options.
            Assert.Equal(new[] { "False", "True" }, (await _service.GetDataSetColumnValueOptions("Person", "Person", "IsCustomer")).Select(o => o.Value).OrderBy(v => v));
            Assert.Equal("age", Assert.Single(await _service.GetFunctionIgrMapOptions("age")).FunctionParameterName);
            Assert.Equal("age", Assert.Single(await _service.GetParameterOptions(new GetParameterOptionsInput { FunctionName = "age", ParameterName = "age" })).Value);
        }

        [Fact]
        public async Task A_batch_configuration_is_kept_edited_listed_deleted_and_recovered()
        {
            var matrixId = await CreateMatrixAsync();
            var id = await CreateBatchConfigAsync(matrixId);

            // The edit view lists the matrices available to the configuration, and here the single
            // one is the matrix it was created with.
            Assert.Equal(matrixId, Assert.Single((await _service.GetRiskAssessmentBatchConfigForEdit(new EntityDto<long>(id))).Matrixes).Id);
            await _service.DeleteRiskAssessmentBatchConfig(new EntityDto<long>(id));
            // After deletion the configuration appears only when deleted items are shown. After
            // recovery it is listed normally under its name.
            Assert.Equal(id, Assert.Single((await _service.GetRiskAssessmentBatchConfigForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { ShowDeletedItems = true })).Items).Id);
            await _service.RecoverRiskAssessmentBatchConfig(new EntityDto<long>(id));
            Assert.Equal("Mensual", Assert.Single((await _service.GetRiskAssessmentBatchConfigForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto())).Items).Name);
        }

        [Fact]
        public async Task A_launched_batch_scores_every_person_keeps_the_history_and_notifies_and_a_second_launch_is_skipped()
        {
            var young = AddPerson(25, "Argentina");
            var adult = AddPerson(50, "Chile");
            var configId = await CreateBatchConfigAsync(await CreateMatrixAsync());

            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));
            // The second launch comes before the first job has run, and it adds no job:
            // WaitingJobAsync would fail on two.
            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));
            await (await WaitingJobAsync<RiskAssessmentAsyncBackgroundJob>())();

            var results = UsingDbContext(c => c.RiskAssessments.OrderBy(a => a.PersonId).Select(a => new { a.PersonId, a.Result, a.Output }).ToList());
            // Scores: the 25-year-old Argentine gets 3 + 1 = 4 and the 50-year-old Chilean gets 1
            // + 2 = 3. Both are Medio, because Medio runs from 3 and 3 is not counted in Bajo.
            Assert.Equal(new[] { (young, 4m, "Medio"), (adult, 3m, "Medio") }, results.Select(r => (r.PersonId.Value, r.Result.Value, r.Output)));
            var history = UsingDbContext(c => c.RiskAssessmentBatchHistories.Single());
            Assert.True(history.Succeeded);
            Assert.Equal(2, history.Evaluated);
            Assert.True(UsingDbContext(c => c.RiskAssessmentBatchJobs.Single().Finished));
            // The finish notification for the tenant reports how many people were evaluated, here
            // "2 evaluated".
            Assert.Contains("2 evaluated", UsingDbContext(c => c.TenantNotifications.Single(n => n.NotificationName == AppNotificationNames.AgentOperationFinished).Data));
        }

        [Fact]
        public async Task The_matrix_and_batch_configuration_lists_are_filtered_by_name_and_sorted()
        {
            await CreateBatchConfigAsync(await CreateMatrixAsync());
            await CreateBatchConfigAsync(await CreateMatrixAsync("Clientes"), "Anual");

            // The name filter "Cli" keeps only the "Clientes" matrix.
            var matrices = await _service.GetMatrixForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { Name = "Cli" });
            // Sorting by name with one result per page returns "Anual" first, while TotalCount
            // still counts both configurations.
            var configs = await _service.GetRiskAssessmentBatchConfigForList(new NamePagedSortedAndFilteredWithShowDeletedItemsInputDto { Sorting = "Name", MaxResultCount = 1 });

            Assert.Equal((1, "Clientes"), (matrices.TotalCount, Assert.Single(matrices.Items).Name));
            Assert.Equal((2, "Anual"), (configs.TotalCount, Assert.Single(configs.Items).Name));
        }

        [Fact]
        public async Task A_smart_batch_scores_each_person_once()
        {
            AddPerson(25, "Argentina");
            AddPerson(50, "Chile");
            // Same two people, but with the Smart method. Each person must still be scored exactly
            // once, giving 2 evaluated and 2 assessments.
            var configId = await CreateBatchConfigAsync(await CreateMatrixAsync(), method: RiskAssessmentMethodType.Smart);

            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));
            await (await WaitingJobAsync<RiskAssessmentAsyncBackgroundJob>())();

            Assert.Equal(2, UsingDbContext(c => c.RiskAssessmentBatchHistories.Single()).Evaluated);
            Assert.Equal(2, UsingDbContext(c => c.RiskAssessments.Count()));
        }

        [Fact]
        public async Task A_batch_cancelled_before_it_runs_is_finished_so_the_next_launch_runs()
        {
            AddPerson(25, "Argentina");
            var configId = await CreateBatchConfigAsync(await CreateMatrixAsync());
            var store = Resolve<IBackgroundJobStore>();
            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));
            var cancelled = Assert.Single(await store.GetWaitingJobsAsync(100), j => Type.GetType(j.JobType) == typeof(RiskAssessmentAsyncBackgroundJob));
            // The execution id in the job's arguments is what cancellation is requested for.
            var executionId = JsonConvert.DeserializeObject<Compliance.Agent.JobArgs>(cancelled.JobArgs).ExecutionId;
            await Resolve<IAgentApplicationService>().RequestJobCancellation(new EntityDto<string>(executionId));
            await (await WaitingJobAsync<RiskAssessmentAsyncBackgroundJob>())();
            // The cancelled job is removed from the store by hand, so the next WaitingJobAsync
            // finds only the newly launched job.
            await store.DeleteAsync(cancelled);

            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));
            await (await WaitingJobAsync<RiskAssessmentAsyncBackgroundJob>())();

            // The first execution is recorded as Aborted, and only the second run stores an
            // assessment.
            Assert.Equal(nameof(TaskState.Aborted), UsingDbContext(c => c.TaskStatuses.Single(t => t.Id == executionId)).TaskState);
            Assert.Single(UsingDbContext(c => c.RiskAssessments.ToList()));
        }

        [Fact]
        public async Task A_person_outside_every_age_range_fails_the_batch_which_keeps_the_error_and_no_assessment()
        {
            // An age of 10 is below every range, so the age concept has no level to give.
            AddPerson(10, "Argentina");
            var configId = await CreateBatchConfigAsync(await CreateMatrixAsync());
            await _service.LaunchRiskAssessmentJob(new EntityDto<long>(configId));

            // The job throws InvalidOperationException. The batch history still records the
            // failure and its message, and no assessment is kept.
            await Assert.ThrowsAsync<InvalidOperationException>(await WaitingJobAsync<RiskAssessmentAsyncBackgroundJob>());

            var history = UsingDbContext(c => c.RiskAssessmentBatchHistories.Single());
            Assert.False(history.Succeeded);
            Assert.Contains("No se encuentra el rango de edad", history.Message);
            Assert.False(UsingDbContext(c => c.RiskAssessments.Any()));
        }

        [Fact]
        public async Task An_entity_evaluation_is_kept_loaded_stored_or_computed_and_listed_among_the_previous_ones()
        {
            var matrixId = await CreateMatrixAsync();
            var person = AddPerson(70, "Chile");
            var other = AddPerson(40, "Argentina");

            // The launcher queues an entity job for one person, which WaitingJobAsync then runs. A
            // 70-year-old Chilean scores 2 + 2 = 4.
            Resolve<RiskAssessmentJobLauncher>().LaunchEntityBackgroundJob(_tenantId, AbpSession.GetUserId(), matrixId, person);
            await (await WaitingJobAsync<EntityRiskAssessmentAsyncBackgroundJob>())();
            var first = UsingDbContext(c => c.RiskAssessments.Single());

            // The person's stored assessment comes back as loaded[0]. The other person has none,
            // and is scored as 40 years old, 1, plus Argentina, 1, giving 2 and Bajo.
            var loaded = (await _service.LoadAssessments(new LoadAssessmentsInput { MatrixId = matrixId, MatrixTargetEntity = MatrixTargetEntity.Person, Ids = new[] { person, other } })).Assessments;
            Assert.Equal(first.Id, loaded[0].Id);
            Assert.Equal((2m, "Bajo"), (loaded[1].Result.Value, loaded[1].Output));

            UsingDbContext(c =>
            {
                // Changing the nationality and evaluating again stores a second assessment for the
                // same person.
                c.Persons.Find(person).Nationality = "Argentina";
                return c.SaveChanges();
            });
            await EvaluateAsync(matrixId, person);
            var second = UsingDbContext(c => c.RiskAssessments.Single(a => a.PersonId == person && a.Id != first.Id));
            // The previous assessments of the second one are just the first. Its Riesgo concept
            // still shows 4, "R" and Medio, and its nationality text still reads "Chile".
            var previous = Assert.Single(await _service.LoadPrevAssessments(second.Id));
            Assert.Equal(first.Id, previous.Id);
            var risk = previous.Concepts.Single(c => c.Name == "Riesgo");
            Assert.Equal((4m, "R", "Medio"), (risk.Igr.Value, risk.ShortName, risk.OperationalDecision));
            Assert.Equal("Chile", previous.Concepts.Single(c => c.Name == "Nacionalidad").ValueText);
        }

        [Fact]
        public async Task A_person_kept_by_the_people_service_is_scored_by_its_age_and_matched_by_its_nationality()
        {
            // A host environment instance is registered before PeopleAppService is resolved below.
            LocalIocManager.IocContainer.Register(Component.For<IWebHostEnvironment>().Instance(new Tests.Data.DataCaptureTests.HostEnvironment()));
            var matrixId = await CreateMatrixAsync();
            var input = new PersonEditInput { PersonType = "0", TipoPersonaId = 1, FechaNacimiento = DateTime.Today.AddYears(-25).AddDays(-1), Nationality = "Argentina" };
            // The service fills in input.Id when it creates the person, and that is how the new id
            // is read back.
            await WithUnitOfWorkAsync(() => Resolve<PeopleAppService>().CreateOrUpdatePerson(input));
            var person = input.Id.Value;

            var assessment = Assert.Single((await _service.LoadAssessments(new LoadAssessmentsInput { MatrixId = matrixId, MatrixTargetEntity = MatrixTargetEntity.Person, Ids = new[] { person } })).Assessments);
            // A 25-year-old Argentine scores 3 + 1 = 4, which is Medio.
            Assert.Equal((4m, "Medio"), (assessment.Result.Value, assessment.Output));
            var rule = new Rule { Conditions = { new RuleCondition { DataSet = "Person", Column = "Nationality", Operator = "=", Value = "Argentina" } } };
            Assert.True((await Resolve<PersonSegmentedInfoService>().ExecuteRuleAsync(_tenantId, person, rule)).IsValid);
        }

        [Fact]
        public async Task The_dashboard_counts_the_assessed_by_risk_level_and_person_type()
        {
            var matrixId = await CreateMatrixAsync();
            // The three people are scored as follows: 25 and Chilean gives 3 + 2 = 5, Alto; 50 and
            // Chilean gives 1 + 2 = 3, Medio; 50 and Argentine with person type 2 gives 1 + 1 = 2,
            // Bajo.
            await EvaluateAsync(matrixId, AddPerson(25, "Chile"));
            await EvaluateAsync(matrixId, AddPerson(50, "Chile"));
            await EvaluateAsync(matrixId, AddPerson(50, "Argentina", personType: 2));
            var dashboard = Resolve<IRiskMatrixDashboardApplicationService>();
            // The date is yesterday, so today's assessments count. Person type 1 limits the second
            // chart to the first two people.
            var input = new ClientsCountByRiskAndPersonTypeInput { MatrixConfigurationId = matrixId, Date = DateTime.Today.AddDays(-1), SelectedPersonType = 1 };

            var byRisk = await dashboard.GetClientsCountByRiskChartData(input);
            var byType = await dashboard.GetClientsCountByRiskAndPersonTypeChartData(input);

            // The first entry of the risk chart is the "totalEvaluados" count of all three, and
            // each level follows with one person.
            Assert.Equal(("totalEvaluados", 3), (byRisk[0].Name, byRisk[0].Value));
            Assert.Equal(new[] { ("Alto", 1), ("Bajo", 1), ("Medio", 1) }, byRisk.Skip(1).Select(d => (d.Name, d.Value)).OrderBy(d => d.Name));
            // For person type 1 the chart totals 2, one Alto and one Medio. The total is sorted to
            // the front before the levels are compared by name.
            Assert.Equal(new[] { ("totalEvaluados", 2), ("Alto", 1), ("Medio", 1) }, byType.Total7Data.Select(d => (d.Name, d.Value)).OrderBy(d => d.Name != "totalEvaluados").ThenBy(d => d.Name));
            Assert.Equal(matrixId, Assert.Single((await dashboard.GetRiskMatrixesWithIds(new GetRiskMatrixesWithIdInput { Id = new[] { matrixId } })).Items).Id);
        }
    }
}
