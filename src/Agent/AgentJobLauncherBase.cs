/*
 * Base for classes that start agent background jobs. It enqueues jobs at normal priority with no
 * delay, either fire-and-forget or awaitable. It resolves a tenant's import and backup
 * directories, finds a tenant's admin user, and localizes text. It also publishes a message
 * notification to one user inside its own unit of work. All collaborators are public settable
 * properties, so they stay null unless the container fills them.
 */
using Abp;
using Abp.BackgroundJobs;
using Abp.Configuration;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.IO.Extensions;
using Abp.Localization;
using Abp.Net.Mail;
using Abp.Notifications;
using System;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Storage;
using Castle.Core.Logging;
using Abp.Authorization.Users;

namespace Peltafen.Compliance.Agent
{
    public abstract partial class AgentJobLauncherBase
    {
        public IBackgroundJobManager BackgroundJobManager { get; set; }
        public IEmailSender EMailSender { get; set; }

        public ILocalizationManager LocalizationManager { get; set; }
        protected string LocalizationSourceName { get; set; }
        public ILogger Logger { get; set; }
        public INotificationPublisher NotificationPublisher { get; set; }
        public ISettingManager SettingManager { get; set; }

        public TaskStatusService StatusService { get; set; }
        public TenantManager TenantManager { get; set; }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }
        public UserManager UserManager { get; set; }

        /// <summary>
        /// Discards the task returned by EnqueueAsync, so the method returns before the job is
        /// stored and an enqueue failure is never observed by the caller.
        /// </summary>
        protected void EnqueueJob<TJob, TArgs>(TArgs args)
            where TJob : IBackgroundJobBase<TArgs>
             where TArgs : IJobArgs
        {
            _ = BackgroundJobManager.EnqueueAsync<TJob, TArgs>(args, BackgroundJobPriority.Normal, TimeSpan.Zero);
        }

        /// <summary>
        /// Returns the enqueue task so the caller can await storage of the job and see any failure.
        /// </summary>
        protected Task EnqueueJobAsync<TJob, TArgs>(TArgs args)
            where TJob : IBackgroundJobBase<TArgs>
            where TArgs : IJobArgs
        {
            return BackgroundJobManager.EnqueueAsync<TJob, TArgs>(args, BackgroundJobPriority.Normal, delay: TimeSpan.Zero);
        }

        /// <summary>
        /// Throws a plain Exception when the tenant is null or has a blank ImportFilesDirectory.
        /// The backup path is BackupDirectoryPath with AppFolders.TransactionFiles appended
        /// directly, with no separator added between them.
        /// </summary>
        protected void GetImportServiceDirectories(Tenant tenant, out string sourceDirectory, out string backupDirectory)
        {
            if (tenant == null)
            {
                throw new Exception($"No se encontró el tenant actual.");
            }

            if (string.IsNullOrWhiteSpace(tenant.ImportFilesDirectory))
            {
                throw new Exception($"No se encontraron los directorios por defecto para el tenant '{tenant.TenancyName}'.");
            }

            sourceDirectory = tenant.ImportFilesDirectory;

            DefaultTenantStorageInformation tenantInformation = tenant.GetDefaultTenantStorageInformation();
            backupDirectory = $"{tenantInformation.BackupDirectoryPath}{AppFolders.TransactionFiles}";
        }

        /// <summary>
        /// Same checks and results as the Tenant overload, but the tenant is first loaded through
        /// TenantManager.
        /// </summary>
        protected void GetImportServiceDirectories(int tenantId, out string sourceDirectory, out string backupDirectory)
        {
            Tenant currentTenant = TenantManager.GetById(tenantId);

            if (currentTenant == null)
            {
                throw new Exception($"No se encontró el tenant actual.");
            }

            if (string.IsNullOrWhiteSpace(currentTenant.ImportFilesDirectory))
            {
                throw new Exception($"No se encontraron los directorios por defecto para el tenant '{currentTenant.TenancyName}'.");
            }

            sourceDirectory = currentTenant.ImportFilesDirectory;

            DefaultTenantStorageInformation tenantInformation = currentTenant.GetDefaultTenantStorageInformation();
            backupDirectory = $"{tenantInformation.BackupDirectoryPath}{AppFolders.TransactionFiles}";
        }

        protected Tenant GetTenant(int tenantId)
        {
            return TenantManager.GetById(tenantId);
        }

        /// <summary>
        /// Needs an ambient unit of work. The user id is ignored: it returns the admin of the
        /// identifier's tenant, blocking on .Result.
        /// </summary>
        public virtual User GetUser(UserIdentifier userIdentifier)
        {
            using (IDisposable _ = UnitOfWorkManager.Current.SetTenantId(userIdentifier.TenantId))
            {
                return UserManager.GetAdminAsync().Result;
            }
        }

        protected virtual string L(string name)
        {
            // Always reads from ComplianceConsts.LocalizationSourceName, whatever
            // LocalizationSourceName holds.
            return LocalizationManager.GetString(ComplianceConsts.LocalizationSourceName, name);
        }

        protected async Task SendNotificationAsync(string notificationName, UserIdentifier user, string message, NotificationSeverity severity = NotificationSeverity.Info)
        {
            // A new unit of work is begun so the notification is stored even when no outer one
            // exists; if publishing throws, CompleteAsync is skipped and disposal ends the unit
            // without committing.
            using (IUnitOfWorkCompleteHandle uow = UnitOfWorkManager.Begin())
            {
                using (UnitOfWorkManager.Current.SetTenantId(user.TenantId))
                {
                    // The notification is addressed only to the given user, with the tenant filter
                    // set to that user's tenant.
                    await NotificationPublisher.PublishAsync(notificationName, new MessageNotificationData(message), severity: severity, userIds: new[]
                    {
                    user
                });

                    // Changes are saved while the tenant override is still active, before the
                    // override is disposed and the unit completes.
                    await UnitOfWorkManager.Current.SaveChangesAsync();
                }

                await uow.CompleteAsync();
            }
        }
    }
}
