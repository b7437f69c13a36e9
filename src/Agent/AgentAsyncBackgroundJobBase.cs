/*
 * Shared base for tenant-scoped asynchronous background jobs. It picks a connection string for a
 * tenant, rewriting the database name of failover connection strings, and builds either a raw
 * SqlConnection or a ComplianceDbContext from it. It emails notifications to users, looks up
 * tenants and tenant admins, and writes log entries against a TaskStatus record. Nothing here
 * assigns the protected fields, so a derived job must set _executionId before calling TaskLogger,
 * because every log entry is keyed by it.
 */
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Extensions;
using Abp.Localization;
using Abp.Logging;
using Abp.MultiTenancy;
using Abp.Net.Mail;
using System.Data;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Notifications.Dto;
using Peltafen.Compliance.Url;
using Microsoft.Data.SqlClient;
using Abp;
using TX = System.Threading.Tasks;

namespace Peltafen.Compliance.Agent
{
    public abstract partial class AgentAsyncBackgroundJobBase<TArgs> : AsyncBackgroundJob<TArgs>
    {
        /// <summary>
        /// Key of the TaskStatus record that every TaskLogger overload loads before writing;
        /// WriteLogHeader takes its own id but its follow-up entry still uses this one.
        /// </summary>
        protected string _executionId;
        protected int _tenantId;
        protected Tenant _tenant;
        protected UserIdentifier _userIdentifier;

        /// <summary>
        /// Public settable properties so the container can fill them by property injection; if one
        /// is left null, the methods that use it throw NullReferenceException.
        /// </summary>
        public IDbPerTenantConnectionStringResolver ConnectionStringResolver { get; set; }
        public IDbContextProvider<ComplianceDbContext> DbContextProvider { get; set; }
        public IEmailSender EMailSender { get; set; }
        public TaskStatusService StatusService { get; set; }
        public UserManager UserManager { get; set; }
        public IWebUrlService WebUrlService { get; set; }

        /// <summary>
        /// Divides as decimal and truncates toward zero, so current 1 of total 3 gives 0.333… × 100
        /// = 33, never rounding up; total 0 throws DivideByZeroException.
        /// </summary>
        protected int ComputePercentage(int current, int total)
        {
            //Percentage completed
            decimal percentage = Decimal.Divide(current, total);

            return (int)(percentage * 100);
        }

        /// <summary>
        /// Builds the recipient identifier from the tenant id (null when tenant is null, meaning
        /// host) and the notification's User text, which long.Parse turns into a user id and which
        /// must be numeric or FormatException is thrown; the mail goes to that user's stored
        /// address with the notification's subject and message.
        /// </summary>
        public virtual async TX.Task DispatchNotificationAsync(Tenant tenant, WorkerNotificationData notification)
        {
            UserIdentifier userIdentifier = new(tenant?.Id, long.Parse(notification.User));

            string text = notification.Message;

            await EMailSender.SendAsync((await UserManager.GetUserAsync(userIdentifier)).EmailAddress, notification.Subject, text);
        }

        public virtual Tenant GetTenant(int id)
        {
            // Resolved from the global container on each call rather than injected.
            TenantManager manager = IocManager.Instance.Resolve<TenantManager>();

            return manager.GetById(id);
        }

        public virtual string GetConnectionString(Tenant tenant)
        {
            // The null-conditional test sends a null connection string to the else branch, which
            // returns it unchanged.
            bool resultado = tenant.ConnectionString?.Contains("Failover") == true;

            if (resultado)
            {
                // With "Server=a;Failover Partner=b;Database=x;User ID=u", posicion is
                // "Server=a;Failover Partner=b;Database=", cadena is "x" and resto is ";User
                // ID=u".
                string posicion = tenant.ConnectionString.Substring(0, tenant.ConnectionString.IndexOf(@"Database=") + "Database=".Length);

                // Everything after the first "Database=", used to split the database name from the
                // trailing options.
                string data = tenant.ConnectionString.Substring(tenant.ConnectionString.IndexOf(@"Database=") + "Database=".Length);

                // Takes text only up to the first ';' after the database name; if no ';' follows,
                // IndexOf gives -1 and Substring throws ArgumentOutOfRangeException.
                string cadena = data.Substring(0, data.IndexOf(@";"));

                string resto = data.Substring(data.IndexOf(@";"));

                // Except for tenants whose Name contains "Default", the tenant object passed in is
                // changed in memory so its ConnectionString names the TenancyName database;
                // posicion, cadena and resto were taken beforehand, so the checks below still use
                // the original database name.
                if (!tenant.Name.Contains(@"Default"))
                {
                    tenant.ConnectionString = posicion + tenant.TenancyName + resto;
                }

                // The original database name is tried first, and its string is returned when
                // IsDbAvailable accepts it.
                if (this.IsDbAvailable($"{posicion + cadena + resto}"))
                {
                    return $"{posicion + cadena + resto}";
                }

                // Otherwise the database is swapped for TenancyName: with TenancyName "acme", the
                // example above becomes "Server=a;Failover Partner=b;Database=acme;User ID=u".
                return $"{posicion + tenant.TenancyName + resto}";
            }
            else
            {
                return tenant.ConnectionString;
            }
        }

        public virtual SqlConnection GetDbConnection(Tenant tenant)
        {
            // The connection is created but not opened; the caller opens and disposes it.
            return new SqlConnection(GetConnectionString(tenant));
        }

        public virtual ComplianceDbContext GetDbContext(Tenant tenant)
        {
            string connectionString = GetConnectionString(tenant);
            // A tenant with no usable connection string, including null, falls back to the host's
            // connection string.
            if (connectionString.IsNullOrWhiteSpace())
            {
                connectionString = ConnectionStringResolver.GetNameOrConnectionString(new ConnectionStringResolveArgs(MultiTenancySides.Host));
            }

            DbContextResolver resolver = IocManager.Instance.Resolve<DbContextResolver>();
            // The context is obtained through DbContextResolver for the chosen string with the
            // host side passed, instead of through the injected DbContextProvider.
            DbContextEntry dbContextEntry = resolver.GetDbContextEntry<ComplianceDbContext>(null, connectionString, MultiTenancySides.Host);

            return dbContextEntry.DbContextObject;
        }

        public virtual User GetUser(UserIdentifier userIdentifier)
        {
            // Requires an ambient unit of work, since Current is dereferenced directly. The user
            // id in the identifier is ignored: the tenant filter is switched to its TenantId, and
            // that tenant's admin is returned, blocking on .Result.
            using (IDisposable _ = UnitOfWorkManager.Current.SetTenantId(userIdentifier.TenantId))
            {
                return UserManager.GetAdminAsync().Result;
            }
        }

        public virtual void TaskLogger(string message, LogSeverity severity = LogSeverity.Debug)
        {
            // Each call resolves the repository and reloads the record, so every log entry
            // reflects the latest stored progress and status.
            TaskStatusRepository repo = IocManager.Instance.Resolve<TaskStatusRepository>();

            TaskStatus taskExecution = repo.LoadById(_executionId);

            // The logger is a copy of the stored record with TaskState forced to Executing and the
            // caller's severity, Debug by default.
            TaskLogger logger = new()
            {
                Id = taskExecution.Id,
                Severity = severity,
                User = taskExecution.User,
                Cancellable = taskExecution.Cancellable,
                FriendlyName = taskExecution.FriendlyName,
                HostExecution = taskExecution.HostExecution,
                Percentage = taskExecution.Percentage,
                StartTime = taskExecution.StartTime,
                StatusText = taskExecution.StatusText,
                TaskId = taskExecution.TaskId,
                TaskState = TaskState.Executing.ToString(),
                TaskName = taskExecution.TaskName,
                TenantId = taskExecution.TenantId,
                Total = taskExecution.Total,
                AbortTime = taskExecution.AbortTime,
                DurationMS = taskExecution.DurationMS,
                EndTime = taskExecution.EndTime,
                JobId = taskExecution.JobId,
                LastModificationTime = taskExecution.LastModificationTime,
                LastModifierUserId = taskExecution.LastModifierUserId
            };


            logger.TaskLog(message);
        }

        public virtual void TaskLogger(IDbCommand command, string message, LogSeverity severity=LogSeverity.Debug)
        {
            // The command's SQL text, produced by ToSql, goes on a new line after the message.
            TaskLogger($"{message}\n{command.ToSql()}", severity);
        }

        public virtual void TaskLogger(string message, Exception exception, LogSeverity severity=LogSeverity.Error)
        {
            // Message and exception text are trimmed and joined by one newline;
            // exception.ToString() includes the type, message and stack trace, and severity
            // defaults to Error.
            TaskLogger(message.Trim()+ "\n" + exception.ToString().Trim(), severity);
        }

        /// <summary>
        /// Writes the start entry for the record with id exectionId at Info severity, copying fewer
        /// fields than TaskLogger (no times, duration or job id).
        /// </summary>
        public virtual void WriteLogHeader(object args, string exectionId, string taskName, string friendlyName = "", string description = "")
        {
            TaskStatusRepository repo = IocManager.Instance.Resolve<TaskStatusRepository>();
            TaskStatus currentTask = repo.LoadById(exectionId);

            TaskLogger logger = new()
            {
                Id = currentTask.Id,
                Severity = LogSeverity.Info,
                User = currentTask.User,
                Cancellable = currentTask.Cancellable,
                FriendlyName = currentTask.FriendlyName,
                HostExecution = currentTask.HostExecution,
                Percentage = currentTask.Percentage,
                StartTime = currentTask.StartTime,
                StatusText = currentTask.StatusText,
                TaskId = currentTask.TaskId,
                TaskState = TaskState.Executing.ToString(),
                TaskName = currentTask.TaskName,
                TenantId = currentTask.TenantId,
                Total = currentTask.Total
            };

            // Blank parts are dropped, so taskName "Import", friendlyName "" and description
            // "file.csv" give "Import - file.csv".
            logger.TaskBegin(taskName + (string.IsNullOrWhiteSpace(friendlyName) ? "" : $" - {friendlyName}") + (string.IsNullOrWhiteSpace(description) ? "" : $" - {description}"));

            // Logged through TaskLogger, which loads by _executionId rather than exectionId, so
            // both entries land on the same record only when the two ids match; args appears
            // through its ToString.
            TaskLogger($"Enviado a procesar\nTarea: {taskName}\nArgumentos: {args}");
        }

        /// <summary>
        /// Reads from the localization source named by the caller, through the static
        /// LocalizationHelper.
        /// </summary>
        protected string LS(string sourceName, string name)
        {
            return LocalizationHelper.GetString(sourceName, name);
        }
    }
}
