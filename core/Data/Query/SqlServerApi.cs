/*
 * Gives both EF Core and raw SQL access to the compliance database through one
 * ComplianceDbContext, which a factory creates on first use. The connection-string constructor
 * builds a new context on the Npgsql provider and owns it. The factory and context constructors do
 * not own theirs. Callers read DbSets and the outbox wrapper, save changes, or run SQL text on the
 * context's connection. Dispose frees the context only when this instance owns it.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Queues;
using Peltafen.Compliance.Workflows;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// Raw data access over the connection of a ComplianceDbContext, made when first used.
    /// </summary>
    public partial class SqlServerApi : IDisposable
    {
        private readonly Func<ComplianceDbContext> _dbContextFactory;
        private ComplianceDbContext _dbContext;
        /// <summary>
        /// True only after the connection-string constructor; it decides whether Dispose frees the
        /// context.
        /// </summary>
        private readonly bool _ownsDbContext;

        public SqlServerApi(Func<ComplianceDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        public SqlServerApi(string connectionString)
            : this(() => new ComplianceDbContext(new DbContextOptionsBuilder<ComplianceDbContext>().UseNpgsql(connectionString).Options))
        {
            // Set after the chained constructor has stored the factory; the other constructors
            // leave it false.
            _ownsDbContext = true;
        }

        public SqlServerApi(ComplianceDbContext dbContext)
            : this(() => dbContext)
        {
        }

        /// <summary>
        /// The factory runs once as long as it returns non-null. Later reads reuse the cached
        /// context, so all members share one context and its change tracker.
        /// </summary>
        public ComplianceDbContext DbContext => _dbContext ??= _dbContextFactory();

        /// <summary>
        /// Disposes the context only when it was made here from a connection string.
        /// </summary>
        public void Dispose()
        {
            if (_ownsDbContext)
            {
                // The context is null when it was never read, and then nothing is freed.
                _dbContext?.Dispose();
            }
        }

        public DbSet<WorkflowInstance> WorkflowInstances => DbContext.WorkflowInstances;

        public DbSet<FileAttachment> FileAttachments => DbContext.FileAttachments;

        public DbSet<RequestedStepAttachment> RequestedStepAttachments => DbContext.RequestedStepAttachments;

        public DbSet<JobRequestedAttachment> JobRequestedAttachments => DbContext.JobRequestedAttachments;

        public DbSet<Job> Jobs => DbContext.Jobs;

        public DbSet<WorkflowInboxInfo> WorkflowInboxes => DbContext.WorkflowInboxes;

        /// <summary>
        /// A new wrapper over the AppEvents set on every read.
        /// </summary>
        public AppEventOutbox AppEvents => new AppEventOutbox(DbContext.AppEvents);

        public int SaveChanges()
        {
            return DbContext.SaveChanges();
        }

        public static SqlServerApi GetSqlServerApi(string connectionString)
        {
            return new SqlServerApi(connectionString);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql)
        {
            var connection = DbContext.Database.GetDbConnection();
            // Remembers whether this call opened the connection so that it closes only what it
            // opened. A connection that was already open stays open afterwards.
            var opened = connection.State != ConnectionState.Open;
            if (opened)
            {
                await connection.OpenAsync();
            }

            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                // Returns the number of rows the statement affected, as the provider reports it.
                return await command.ExecuteNonQueryAsync();
            }
            finally
            {
                if (opened)
                {
                    // Runs in finally, so the connection this call opened is closed even when the
                    // command throws.
                    await connection.CloseAsync();
                }
            }
        }
    }
}
