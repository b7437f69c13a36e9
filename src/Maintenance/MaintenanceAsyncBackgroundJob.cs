/*
 * Runs maintenance for one tenant as a queued background job. ExecuteAsync looks up optional
 * switches by name in AdditionalArgs and runs the steps in a fixed order: attachment cleanup,
 * temporary-file cleanup, backup-file cleanup, single-table cleanup, cycle cleanup, counter
 * recalculation and database shrink. Most steps run when their switch is absent. Table cleanup
 * needs a TableId, and the shrink needs an explicit true. Each cleanup step and the shrink open
 * their own unit of work and call a named database command. They log and swallow their errors, so
 * a failure in one does not stop the next.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using Microsoft.Extensions.Logging;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Maintenance
{
    [MultiTenancySide(MultiTenancySides.Host)]
    public partial class MaintenanceAsyncBackgroundJob : AgentAsyncBackgroundJobBase<JobArgs>, ITransientDependency
    {
        public const string TaskName = "Compliance.Maintenance.Job";
        public const string HistoryIdArgName = "MaintenanceHistoryId";
        public const string TargetTenantIdArgName = "TargetTenantId";


        public override async Task ExecuteAsync(JobArgs args)
        {
            // FirstOrDefault means the first argument with a given name wins when names repeat. A
            // missing argument yields null, which this check treats as "run"; only an explicit
            // false skips the step.
            var aktachmentDbOperation = args.AdditionalArgs.FirstOrDefault(x => x.Name == "AktachmentDbOperation");
            if (aktachmentDbOperation == null || aktachmentDbOperation.GetValue<bool>())  // By default make it true
            {
                await this.HandleAktDbCleanup(args);
            }

            var tmpFilesCleanupDbOperation = args.AdditionalArgs.FirstOrDefault(x => x.Name == "TempFileCleanupDbCommand");
            if (tmpFilesCleanupDbOperation == null || tmpFilesCleanupDbOperation.GetValue<bool>())  // By default make it true
            {
                await this.HandleTempFileCleanup(args);
            }

            var backupsFileCleanupDbOperation = args.AdditionalArgs.FirstOrDefault(x => x.Name == "BackupFileCleanupDbCommand");
            if (backupsFileCleanupDbOperation == null || backupsFileCleanupDbOperation.GetValue<bool>())  // By default make it true
            {
                await this.HandleDataBaseBackupFileCleanup(args);
            }

            // This step has no default. It runs only when a TableId argument is present and holds
            // a non-null integer.
            var cleanupTableId = args.AdditionalArgs.FirstOrDefault(x => x.Name == "TableId");
            if (cleanupTableId != null && cleanupTableId.GetValue<int?>() != null)
            {
                await this.HandleDataBaseTableCleanup(args);
            }

            var cycleCleanupDbCommand = args.AdditionalArgs.FirstOrDefault(x => x.Name == "CycleCleanupDbCommand");
            if (cycleCleanupDbCommand == null || cycleCleanupDbCommand.GetValue<bool>())  // By default make it true
            {
                await this.HandleDataBaseCycleCleanup(args);
            }

            var recalcCountersDbCommand = args.AdditionalArgs.FirstOrDefault(x => x.Name == "RecalcCountersDbCommand");
            // The counter recalculation is not inside a try block, so an error here ends
            // ExecuteAsync before the shrink step is reached.
            if (recalcCountersDbCommand == null || recalcCountersDbCommand.GetValue<bool>())  // By default make it true
            {
                _ = await _cycleRepository.CalculateCycleCountersAsync();
                _ = await _cycleRepository.CalculateAutomaticCycleOwnerCountersAsync();
            }

            var dbshrinkOperation = args.AdditionalArgs.FirstOrDefault(x => x.Name == "DbshrinkDbCommand");
            // The shrink is opt-in. A missing DbshrinkDbCommand argument, or one set to false,
            // skips it.
            if (dbshrinkOperation != null && dbshrinkOperation.GetValue<bool>())  // By default do NOT make it run!
            {
                try
                {
                    // This operation should be made by system user
                    Logger.LogInformation($"STARTED DB SHRINK BACKGROUND JOB. History id = {args.HistoryId}");
                    using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                    using var uow = uowManager.Object.Begin();
                    // The resolve arguments carry no tenant, so the target tenant reaches the
                    // database command only as its first quoted argument.
                    var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));
                    // Every cleanup command uses the same argument pattern. First comes the tenant
                    // id, then 1 or 0 for IsCleanUpHistoricEntries. Next is a years value:
                    // DbCleanUpHistoryYearsNumber when the strategy is AskedYearsBefore, otherwise
                    // the strategy's integer value. A trailing '0' ends the list. Tenant 5 with
                    // historic cleanup on and AskedYearsBefore set to 3 gives "dbshrink '5', '1',
                    // '3', '0'".
                    await sqlServer.ExecuteNonQueryAsync($"dbshrink '{args.TargetTenantId}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                    await this.ConditionalSaveChangesAsync(uowManager.Object);
                    await uow.CompleteAsync();
                    Logger.LogInformation($"FINISHED DB SHRINK BACKGROUND JOB.");
                }
                catch (Exception exception)
                {
                    // The error is logged with its UTC time and not rethrown, so ExecuteAsync
                    // finishes normally.
                    Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
                }
            }
        }

        /// <summary>
        /// Issues tempFileCleanup once, with the argument pattern described for the shrink command,
        /// inside its own unit of work.
        /// </summary>
        private async Task HandleTempFileCleanup(JobArgs args)
        {
            try
            {
                // This operation should be made by system user
                Logger.LogInformation($"STARTED TEMPORARY FILE CLEAN UP BACKGROUND JOB: {MaintenanceProcessingHelper.CreateCleanupDescription(args.AdditionalArgs)}. History id = {args.HistoryId}");
                using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                using var uow = uowManager.Object.Begin();
                var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));
                await sqlServer.ExecuteNonQueryAsync($"tempFileCleanup '{args.TargetTenantId}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                await this.ConditionalSaveChangesAsync(uowManager.Object);
                await uow.CompleteAsync();
                Logger.LogInformation($"FINISHED TEMPORARY FILE CLEAN UP BACKGROUND JOB.");
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
            }
        }

        /// <summary>
        /// Issues backupFileCleanup once with the same arguments and the same log-and-continue
        /// error handling.
        /// </summary>
        private async Task HandleDataBaseBackupFileCleanup(JobArgs args)
        {
            try
            {
                // This operation should be made by system user
                Logger.LogInformation($"STARTED DATABASE BACKUP FILE CLEAN UP BACKGROUND JOB: {MaintenanceProcessingHelper.CreateCleanupDescription(args.AdditionalArgs)}. History id = {args.HistoryId}");
                using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                using var uow = uowManager.Object.Begin();
                var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));
                await sqlServer.ExecuteNonQueryAsync($"backupFileCleanup '{args.TargetTenantId}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                await this.ConditionalSaveChangesAsync(uowManager.Object);
                await uow.CompleteAsync();
                Logger.LogInformation($"FINISHED DATABASE BACKUP FILE CLEAN UP BACKGROUND JOB.");
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
            }
        }

        /// <summary>
        /// Works in two phases. Customer rows are first updated through a maintenance DbContext for
        /// the target tenant, then aktachmentDbCleanup is called repeatedly until it reports
        /// nothing left.
        /// </summary>
        private async Task HandleAktDbCleanup(JobArgs args)
        {
            try
            {
                // This operation should be made by system user
                Logger.LogInformation($"STARTED ATTACHMENT CLEAN UP BACKGROUND JOB: {MaintenanceProcessingHelper.CreateCleanupDescription(args.AdditionalArgs)}. History id = {args.HistoryId}");
                using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                using var uow = uowManager.Object.Begin();
                // The context is built for the target tenant, with isMaintenanceContext set to
                // true, and is disposed when the method exits.
                using var context = IocResolver.ResolveAsDisposable<ComplianceDbContext>(new { tenantId = args.TargetTenantId, isMaintenanceContext = true });
                // Data-access filters and tracking are switched off, and a raw condition is added
                // that is false only for rows whose kwcName is 'ACP' and whose ssn is null.
                // KwcName, Ssn, Location, City and Plz are all passed as null.
                _ = await context.Object.UpdateKwcSsnCustomersFilteredForDatabaseMaintenanceAsync(filter => filter.WithoutDataAccessFilter().WithoutTracking().AndThenTransform($@"(case when kwcName = 'ACP' and ssn is null then 1 else 0 end) = 0"), new
                {
                    KwcName = (String)null,
                    Ssn = (String)null,
                    Location = (String)null,
                    City = (String)null,
                    Plz = (String)null,
                });
                Logger.LogInformation($"ATTACHMENT CLEANUP: Po obradi ACP komitenti > {context.Object.KwcSsnCustomers.Count()}");
                var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));
                int aktDeleteCount;
                // The loop always runs at least once and repeats while the command returns a count
                // above zero, so the cleanup proceeds in repeated passes. Changes are saved after
                // each pass.
                do
                {
                    aktDeleteCount = await sqlServer.ExecuteNonQueryAsync($"aktachmentDbCleanup '{args.TargetTenantId}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                    await this.ConditionalSaveChangesAsync(uowManager.Object);
                } while (aktDeleteCount > 0);

                await uow.CompleteAsync();
                Logger.LogInformation($"FINISHED ATTACHMENT CLEAN UP BACKGROUND JOB.");
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
            }
        }

        /// <summary>
        /// Cleans a single table, chosen by the TableId argument, by repeating tableCleanup until
        /// it returns zero.
        /// </summary>
        private async Task HandleDataBaseTableCleanup(JobArgs args)
        {
            try
            {
                // This operation should be made by system user
                Logger.LogInformation($"STARTED DATABASE TABLE CLEAN UP BACKGROUND JOB: {MaintenanceProcessingHelper.CreateCleanupDescription(args.AdditionalArgs)}. History id = {args.HistoryId}");
                using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                using var uow = uowManager.Object.Begin();
                var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));
                int aktDeleteCount;
                do
                {
                    // Here the table id sits second, between the tenant id and the historic flag.
                    // Single throws when more than one TableId argument exists, even though
                    // ExecuteAsync's FirstOrDefault check let the step start; the catch below then
                    // logs that error.
                    aktDeleteCount = await sqlServer.ExecuteNonQueryAsync($"tableCleanup '{args.TargetTenantId}', '{args.AdditionalArgs.WhereArgNameIs("TableId").Single().GetValue<int>()}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                    await this.ConditionalSaveChangesAsync(uowManager.Object);
                } while (aktDeleteCount > 0);
                await uow.CompleteAsync();
                Logger.LogInformation($"FINISHED DATABASE TABLE CLEAN UP BACKGROUND JOB.");
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
            }
        }

        /// <summary>
        /// Issues cycleCleanup once. It runs before the counter recalculation in ExecuteAsync, so
        /// the recalculated counters reflect the cleaned data.
        /// </summary>
        private async Task HandleDataBaseCycleCleanup(JobArgs args)
        {
            try
            {
                // This operation should be made by system user
                Logger.LogInformation($"STARTED CYCLE CLEAN UP BACKGROUND JOB: {MaintenanceProcessingHelper.CreateCleanupDescription(args.AdditionalArgs)}. History id = {args.HistoryId}");
                using var uowManager = IocResolver.ResolveAsDisposable<IUnitOfWorkManager>();
                using var uow = uowManager.Object.Begin();
                var sqlServer = new SqlServerApi(await _connectionStringResolver.GetNameOrConnectionStringAsync(new ConnectionStringResolveArgs()));                
                await sqlServer.ExecuteNonQueryAsync($"cycleCleanup '{args.TargetTenantId}', '{(args.DbCleanUpSelectionCommand.IsCleanUpHistoricEntries ? 1 : 0)}', '{(args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy == DbCleanUpHistoryYearStrategyTypes.AskedYearsBefore ? args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearsNumber : (int)args.DbCleanUpSelectionCommand.DbCleanUpHistoryYearStrategy)}', '0'");
                await this.ConditionalSaveChangesAsync(uowManager.Object);
                await uow.CompleteAsync();
                Logger.LogInformation($"FINISHED CYCLE CLEAN UP BACKGROUND JOB.");
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, $"Database maintenance failed at: {DateTime.UtcNow}");
            }
        }
    }
}
