/*
 * Runs one queued import for a tenant and records how it went as a text log kept in memory. It
 * writes localized start and end lines, calls ImportServiceJobLauncher.ImportFile and adds one
 * line for each data-quality exception it returns. Configuration and compliance exceptions are
 * written to the log and the job still ends normally; any other exception is wrapped and rethrown.
 * After a normal end the log is flushed and stored as the tenant's binary object in a unit of work
 * of its own.
 */
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Localization;
using Abp.MultiTenancy;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Transactions;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Data.Capture
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public class ImportServiceAsyncBackgroundJob : AgentAsyncBackgroundJobBase<ImportServiceArgs>, ITransientDependency
    {
        public const string TaskName = "DataImportService";

        public override async Task ExecuteAsync(ImportServiceArgs args)
        {
            // Reused by both units of work below; each using disposes them when its block ends.
            IUnitOfWorkCompleteHandle completeUow;
            IDisposable disposable;

            using (var ms = new MemoryStream())
            using (var logWriter = new StreamWriter(ms))
            {
                try
                {
                    // A new unit scoped to the job's tenant, so the import runs under that
                    // tenant's data filters and outside any caller transaction.
                    using (completeUow = UnitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
                    using (disposable = CurrentUnitOfWork.SetTenantId(args.TenantId))
                    {
                        // Looked up once and used as line prefixes, so the stored log reads in the
                        // localization source's language.
                        var localJobExecutionError = dataPluginDLC.LocalizationSource.GetString("DataImportProcessResult.JobExecutionError");
                        var localJobExecutionSucess = dataPluginDLC.LocalizationSource.GetString("DataImportProcessResult.JobExecutionSucess");
                        var localJobExecutionRejected = dataPluginDLC.LocalizationSource.GetString("DataImportProcessResult.JobExecutionRejected");
                        var localJobDataQualityProblem = dataPluginDLC.LocalizationSource.GetString("DataImportProcessResult.JobDataQualityProblem");
                        var localJobExecutionStarted = dataPluginDLC.LocalizationSource.GetString("DataImportProcessResult.JobExecutionStarted");

                        try
                        {
                            // "G" gives the current culture's short date and long time; a failure
                            // to write this line is ignored and the import still runs.
                            await logWriter.WriteLineAsync($"{localJobExecutionStarted} at: [{DateTime.Now.ToString("G")}]");
                        }
                        catch (Exception ex)
                        {
                            ;
                        }

                        try
                        {
                            var jobLauncher = LocalIocManager.Resolve<ImportServiceJobLauncher>();                            

                            // Each exception returned by ImportFile adds one log line with the
                            // data-quality prefix and its message.
                            foreach (var inputFileException in jobLauncher.ImportFile(args))
                                await logWriter.WriteLineAsync($"{localJobDataQualityProblem} {inputFileException.Message}");

                            await logWriter.WriteLineAsync($"{localJobExecutionSucess} at: [{DateTime.Now.ToString("G")}]");
                        }
                        catch (ConfigurationException ex)
                        {
                            // A configuration problem is logged and written as an execution error;
                            // the job itself does not fail.
                            Logger.Error(ex.ToString(), ex);
                            await logWriter.WriteLineAsync($"{localJobExecutionError} {ex.ToLogString()}");
                        }
                        catch (PeltafenComplianceException ex)
                        {
                            // Other compliance exceptions are written as data-quality problems,
                            // again without failing the job.
                            Logger.Error(ex.ToString(), ex);
                            await logWriter.WriteLineAsync($"{localJobDataQualityProblem} {ex.ToLogString()}");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex.ToString(), ex);

                            // The wrapped exception passes through the outer catch, which logs it
                            // a second time and rethrows, so the save block below is skipped and
                            // no log is stored for this run.
                            throw new PeltafenComplianceException($"Import At: [{DateTime.Now.ToString("G")}] ]: " + ex.ToString(), ex);
                        }
                    }

                    try
                    {
                        // StreamWriter buffers its text; without Flush the MemoryStream could lack
                        // the last lines when ToArray copies it.
                        logWriter.Flush();

                        ms.Position = 0;

                        // One Guid serves as both the object Id and the file-name suffix, e.g.
                        // "DataImportProcess [7] [in.txt] at [time] <guid>.txt", so two runs in
                        // the same second still get distinct names.
                        var id = Guid.NewGuid();

                        var binaryObject = new BinaryObject_Tenant(new BinaryObject(args.TenantId, ms.ToArray(), $"DataImportProcess [{args.ImportConfigurationId}] [{args.FileName}] at [{DateTime.Now.ToString("G")}] <{id}>.txt")
                        {
                            Id = id
                        });

                        // The log is saved in its own new unit that is completed here, so it is
                        // kept apart from the import's unit; a failure while saving is ignored by
                        // the empty catch.
                        using (completeUow = UnitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
                        using (disposable = CurrentUnitOfWork.SetTenantId(args.TenantId))
                        {
                            await BinaryObjectManager.SaveAsync(binaryObject);
                            completeUow.Complete();
                        }                   
                    }
                    catch { ;}
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString(), ex);

                    throw;
                }
            }
        }
    }
}
