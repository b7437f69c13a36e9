/*
 * Starts data imports in two ways and keeps recurring imports scheduled. EnqueueImportProcess
 * takes an uploaded file, checks that its name stays inside the agent directory, validates the
 * configuration, stores the file if it is new and queues ImportServiceAsyncBackgroundJob.
 * LaunchImportProcess derives the file name from a job id and the repository name, moves that file
 * from the temp directory into the agent directory and queues the same job under that job id. Both
 * load the configuration in a new tenant-scoped unit of work and queue the job before completing
 * it. ScheduleJob and UnscheduleJob add and remove a recurring worker keyed by the configuration
 * id.
 */
using Abp;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Extensions;
using Abp.Localization;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Data.Capture.Services;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Timing;
using Peltafen.Compliance.Errors;
using Abp.Threading.BackgroundWorkers;

namespace Peltafen.Compliance.Data.Capture
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class ImportServiceJobLauncher : AgentJobLauncherBase, ITransientDependency
    {
        /// <summary>
        /// The binary object manager goes to the base class; EnqueueImportProcess uses it to store
        /// new files.
        /// </summary>
        public ImportServiceJobLauncher(IBinaryObjectManager binaryObjectManager) : base(binaryObjectManager)
        {
        }

        [UnitOfWork]
        public async Task EnqueueImportProcess(int tenantId, long userId, long importConfigurationId, string fileName, byte[] fileContent)
        {
            // Every path out, the early return and thrown exceptions included, reaches the Release
            // in the finally.
            @lock.Wait();

            try
            {
                using (var completeUow = UnitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
                using (var disposable = CurrentUnitOfWork.SetTenantId(tenantId))
                using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
                { 
                    // Only configurations that have a repository are found; a missing one ends the
                    // call with no file stored, no job queued and the unit left uncompleted.
                    var importConfiguration = context.ImportConfiguration
                        .Include(x => x.Repository)
                        .IncludeFilters()
                        .Where(x => x.Repository != null)
                        .SingleOrDefault(x => x.Id == importConfigurationId);
                    
                    if (importConfiguration == null)
                        return;

                    var dataPluginImportSource = Path.Combine(agentDirectory);

                    if (!Directory.Exists(dataPluginImportSource))
                    {
                        Directory.CreateDirectory(dataPluginImportSource);
                    }

                    // The name comes from the caller, e.g. "..\\other\\x.txt" resolves outside the
                    // directory and is rejected before anything is written.
                    var fullFileName = Path.Combine(dataPluginImportSource, fileName);

                    if (!IsInsideDirectory(dataPluginImportSource, fullFileName))
                    {
                        throw new ArgumentException("The file name must refer to a file inside the import directory.", nameof(fileName));
                    }

                    // An existing file is kept and not overwritten; the configuration is validated
                    // only when a new file is written, before it is written, and a failing check
                    // throws before any file is kept or job is queued.
                    if (!File.Exists(fullFileName))
                    {
                        var importConfigurationLoaderService = LocalIocManager.Resolve<ImportConfigurationLoaderService>();

                        // The bool result and the out values are discarded: only a thrown
                        // ConfigurationException stops the file from being saved and the job from
                        // being queued.
                        importConfigurationLoaderService.LoadAndValidatePlainTextImportConfigurationAndRepository(importConfiguration,
                            out _, out _, out _);

                        // fileContent is stored under the full path inside the agent directory.
                        await BinaryObjectManager.SaveFileBinaryObjectAsync(fullFileName, fileContent);
                    }

                    // import process
                    var importJobArgs = new ImportServiceArgs()
                    {
                        TenantId = tenantId,
                        TenancyName = tenancyName,
                        UserIdentifier = new UserIdentifier(tenantId, userId),

                        FileName = fileName,
                        ImportConfigurationId = importConfiguration.Id,

                        ExecutionId = string.Empty,

                        SourceDirectory = importConfiguration.SourceDirectory,
                        BackupDirectory = importConfiguration.BackupDirectory
                    };

                    // The job is queued with ExecutionId empty, unlike LaunchImportProcess, which
                    // passes its job id.
                    await BackgroundJobManager.EnqueueAsync<ImportServiceAsyncBackgroundJob, ImportServiceArgs>(importJobArgs);

                    // Completed only after the enqueue, so a failure while queuing leaves this
                    // unit uncompleted.
                    completeUow.Complete();
                }
            }
            finally
            {
                @lock.Release();
            }
        }

        [UnitOfWork]
        public void LaunchImportProcess(int tenantId, long userId, long importConfigurationId, string jobId)
        {
            using (var completeUow = UnitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            using (var disposable = CurrentUnitOfWork.SetTenantId(tenantId))
            using (var context = LocalIocManager.Resolve<ComplianceDbContext>())
            {
                ImportConfiguration importConfiguration;

                try
                {
                    // Single throws when no configuration or more than one matches; the catch
                    // swallows that and the method returns without queuing anything.
                    importConfiguration = context.ImportConfiguration
                    .Where(x => x.Id == importConfigurationId)
                    .Include(x => x.Repository)
                    .IncludeFilters()
                    .Single();
                }
                catch (Exception ex)
                {
                    ;

                    return;
                }

                // import process input file
                string fileName = string.Empty;

                var dataPluginImportSource = Path.Combine(agentDirectory);

                if (!Directory.Exists(dataPluginImportSource))
                {
                    Directory.CreateDirectory(dataPluginImportSource);
                }

                // E.g. jobId "42" and repository "Clients" give "42_Clients.txt".
                fileName = String.Concat(jobId, "_", importConfiguration.Repository.Name, ".txt");

                // A file of that name already in the agent directory means an import for this job
                // and repository is pending, so a ConfigurationException with the localized
                // "already in progress" text is thrown.
                if (File.Exists(Path.Combine(dataPluginImportSource, fileName)))
                {
                    var message = dataPluginDLC.LocalizationSource.GetString("DataImportProcess.ImportProcessFor");
                    throw new ConfigurationException(message + " " + fileName + " " + dataPluginDLC.LocalizationSource.GetString("DataImportProcess.AlreadyInProgess"));
                }

                try
                {
                    // The file is expected in the temp directory under the same name; if the move
                    // fails the error is ignored and the job is still queued.
                    var temp = Path.Combine(dataPluginTempDirectory, fileName);
                    Directory.Move(temp, Path.Combine(dataPluginImportSource, fileName));
                }
                catch { ;}

                // import process
                var importJobArgs = new ImportServiceArgs()
                {
                    TenantId = tenantId,
                    TenancyName = tenancyName,
                    UserIdentifier = new UserIdentifier(tenantId, userId),

                    FileName = fileName,
                    ImportConfigurationId = importConfiguration.Id,

                    ExecutionId = jobId,

                    SourceDirectory = importConfiguration.SourceDirectory,
                    BackupDirectory = importConfiguration.BackupDirectory
                };

                // Queued before this method completes its unit of work.
                BackgroundJobManager.Enqueue<ImportServiceAsyncBackgroundJob, ImportServiceArgs>(importJobArgs);

                completeUow.Complete();
            }
        }

        /// <summary>
        /// Only recurrent configurations are scheduled; the worker is keyed by the configuration
        /// id, the same key UnscheduleJob removes, and the callback copies the configuration, user
        /// and tenant ids onto the worker instance.
        /// </summary>
        public static void ScheduleJob(int tenantId, long userId, ImportConfiguration ic)
        {

            if (ic.IsRecurrent)
            {
                IocManager.Instance.Resolve<IRecurringBackgroundWorkerManager>()
                    .Schedule<ImportServiceJobInstance>(ic.Id, false, 2000, 999111,
                    x => { x.ImportConfigurationId = ic.Id; x.UserId = userId; x.TenantId = tenantId; });
            }         
        }

        /// <summary>
        /// Appending the separator stops a sibling from matching by prefix: base "/agent" becomes
        /// "/agent/", so "/agent2/f.txt" is outside while "/agent/f.txt" is inside;
        /// "/agent/../etc/f" resolves to "/etc/f" and is outside too.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // Ordinal is case-sensitive, so a path that differs from the base only in letter case
            // counts as outside.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Non-recurrent configurations have no worker, so nothing is removed for them.
        /// </summary>
        public static void UnscheduleJob(int tenantId, ImportConfiguration ic)
        {

            if (ic.IsRecurrent)
            {
                IocManager.Instance.Resolve<IRecurringBackgroundWorkerManager>()
                    .Remove<ImportServiceJobInstance>(ic.Id);
            }
        }
    }
}
