/*
 * Runs a batch risk assessment for one stored configuration and records the outcome in a
 * RiskAssessmentBatchHistory row. It builds a query over the configuration's data source and
 * evaluates every matching record through RiskAssessmentService according to the configured
 * method. Each per-record callback takes its service from a ThreadLocal; these services share the
 * main service's segment and the single context, and the callbacks count with Interlocked so
 * concurrent increments are not lost. Errors are caught and written to the history record, and
 * they are rethrown only after the history is saved and a faulted notification is published.
 */
using Abp.Dependency;
using Abp.EntityFrameworkCore.Uow;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Host)]
    public partial class RiskAssessmentAsyncBackgroundJob : AgentAsyncBackgroundJobBase<JobArgs>, ITransientDependency
    {
        /// <summary>
        /// Task identification
        /// </summary>
        public const string TaskName = "RiskMatrix.RiskAssessmentJob";

        /// <summary>
        /// Operation configuration id
        /// </summary>
        public const string ConfigurationIdArgName = "ConfigurationId";

        /// <inheritdoc/>
        public async override Task ExecuteAsync(JobArgs args)
        {
            var sw = new Stopwatch();
            sw.Start();

            var arguments = new
            {
                configId = args.ArgumentOf(ConfigurationIdArgName),
            };

            Logger.Debug($"{TaskName} arguments: ConfigurationId = {arguments.configId}.");

            var riskService = IocResolver.Instance.Resolve<RiskAssessmentService>();
            // Set before the ThreadLocal is created, so every per-thread service and the stats
            // collector share this one segment.
            riskService.Segment = new Agent.TSegment();
            // The configuration id is parsed outside the try block, so a missing id throws before
            // any history is recorded or any notification is sent.
            using var record = new RiskAssessmentBatchHistory 
            { 
                Arguments = arguments.ToJson(), 
                Duration = TimeSpan.Zero,
                ConfigurationId = arguments.configId.NotNull().Property(nameof(arguments.configId)).AsLong()
            };

            var threadsvc = new ThreadLocal<RiskAssessmentService>(() =>
            {
                var t = IocResolver.Instance.Resolve<RiskAssessmentService>();
                t.Segment = riskService.Segment;

                return t;
            });
            var count = 0;
            int processTotal = 0, processEvaluated = 0;
            // Holds the caught exception so the history row can be saved before it is rethrown.
            Exception ex = null;
            try
            {
                EFComplianceDbStats activityStats = new EFComplianceDbStats();

                EFComplianceDbStats globalStats;
                using (var stats = new GlobalStatsCollector(riskService.Segment))
                {
                    Logger.DebugFormat("global activities context id: {0}", UnitOfWorkManager.Current?.GetDbContext<ComplianceDbContext>().ContextId.InstanceId);
                    using var wuow = UnitOfWorkManager.Begin();
                    using var cntx = riskService.CreateContext();
                    var config = await riskService.GetRiskAssessmentConfigurationAsync(cntx, arguments.configId.NotNull().Property("configId is required").AsLong());

                    var query = new DbQuery(config.GetDataSource());
                    // Only the Predicate option narrows the query; any other option evaluates
                    // every record of the data source.
                    if (config.GetFilteringOption() == RiskAssessmentFilteringOption.Predicate)
                    {
                        query.AddPredicate(config.GetFilteringPredicate());
                    }
                    // Both counters start at zero; count becomes the number evaluated by both passes.
                    var total = count = 0;
                   
                    // OnlyLast and Smart first score every record of the query; Smart also
                    // skips saving when the risk hash matches the previous one.
                    if (config.Method == RiskAssessmentMethodType.OnlyLast || config.Method == RiskAssessmentMethodType.Smart)
                    {
                        await riskService.Execute(query, t =>
                        {
                            // Passing true only for Smart means unchanged results are dropped
                            // instead of updated, yet total still counts them: with 100 records of
                            // which 30 are unchanged, total is 100.
                            threadsvc.Value.ExecuteRiskEvaluation(cntx, config.GetMatrixConfiguration(), t.Record.GetIdValue().AsLong(), config.Method == RiskAssessmentMethodType.Smart);
                            Interlocked.Increment(ref total);
                        });
                    }

                    // Smart falls through to a full reevaluation only when the service says so,
                    // judged on the number the first pass evaluated.
                    if (config.Method == RiskAssessmentMethodType.Normal ||
                        (config.Method == RiskAssessmentMethodType.Smart && riskService.ShouldExecuteCompleteMatrixReevaluation(total)))
                    {
                        Logger.DebugFormat("Executing complete matrix reevaluation: {0}") ;
                        // The reevaluation selects the id column plus a primary-key column named
                        // '#' followed by the main column. That column is added only when the data
                        // source has no column of that name, compared without regard to case.
                        var selects = new List<Column> { cntx.Services.DataLookupService.GetIdColumn(query.DataSource) };
                        var pkname = "#" + query.DataSource.MainColumn;
                        if (!query.DataSource.Columns.Any(x => pkname.EqualsInvariantCultureIgnoreCase(x.Name)))
                        {
                            selects.Add(new Column { Name = pkname, Alias = pkname });
                        }

                        query.Columns.AddRange(selects);

                        processTotal = (await cntx.Services.DataLookupService.GetCountAsync(query)).AsInt();

                        await riskService.Execute(query, t =>
                        {
                            // Without the drop flag, a record whose risk is unchanged updates its
                            // previous assessment instead of being skipped.
                            threadsvc.Value.ExecuteRiskEvaluation(cntx, config.GetMatrixConfiguration(),
                                t.Record.GetPrimaryKeyValue().AsLong());

                            Interlocked.Increment(ref processEvaluated);
                        });
                    }

                    // For Smart with 100 records and a full reevaluation of the same 100, count is
                    // 200; OnlyLast gives total alone and Normal gives processEvaluated alone.
                    count = total + processEvaluated;

                    globalStats = await stats.Collect();
                    Logger.DebugFormat("global activities DB time: {0}", globalStats.DbTime);
                    // Statistics are collected before completing, and the unit of work is disposed
                    // uncompleted if anything above throws.
                    await wuow.CompleteAsync();
                }

                sw.Stop();
                // The stopwatch is stopped only on this path; the catch blocks read it while it is
                // still running, so their durations cover the time up to the failure.
                record.Success(sw.Elapsed, count);
                record.Peformance = new
                {
                    global = globalStats.ToString(),
                    avg = activityStats.ToString()
                };

                Logger.Debug($"Total execution time: [{sw.Elapsed}]. Users Evaluated: {count}.");
            }
            catch (ValidationException e)
            {
                record.Fail("Validation Error: " + e.Message, sw.Elapsed);
                ex = e;
            }
            catch (ConfigurationException e)
            {
                record.Fail("Configuration Error: " + e.Message, sw.Elapsed);
                ex = e;
            }
            catch (PeltafenComplianceException e)
            {
                record.Fail("PeltafenCompliance Error: " + e.Message, sw.Elapsed);
                ex = e;
            }
            catch (Exception e)
            {
                // Only this catch-all keeps the full exception text; the more specific clauses
                // above are tried first and store only the message.
                record.Fail("Unexpected Error: " + e.ToString(), sw.Elapsed);
                ex = e;
            }

            // Runs after success and failure alike. The context of this thread's service is passed
            // only if this thread created one through the ThreadLocal; otherwise null is passed.
            await RecordBatchHistory(record, threadsvc != null  && threadsvc.IsValueCreated ? threadsvc.Value.GetContext() : null);

            if (ex != null)
            {
                await PublishFaultedNotification(args, ex);
                Logger.ErrorIfNotUnauthorized(ex);
                throw ex;
            }
            else
            {
                // The same count fills both placeholders of the localized message.
                Agent.Notifications.AgentOperationFinishedNotificationData data = ExecuteSuccessNotification(args,
                    string.Format(L("NotificationRiskAssessmentToUserMessage"), count, count));

                PublishFinishedNotification(data.NotificationForUser, data.SuccessMessageForUser, args);
            }

            sw.Stop();

            Logger.Debug($"{TaskName}/{arguments.configId} job has been finished. Execution time: {sw.Elapsed}");
        }
    }
}
