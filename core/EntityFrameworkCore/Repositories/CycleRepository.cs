/*
 * Runs two stored procedures by name on the current unit of work's context. Each method returns
 * the affected-row count the provider reports.
 */
using System.Data;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Peltafen.Compliance.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// The cycle counters are kept by stored procedures of the database, like the maintenance
    /// clean-ups; these run them and return the rows they changed.
    /// </summary>
    public class CycleRepository : ITransientDependency
    {
        private readonly IDbContextProvider<ComplianceDbContext> _dbContextProvider;

        public CycleRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        /// <summary>
        /// ABP's interceptor can only wrap a virtual method. The call then runs inside a unit of
        /// work whose transaction the command joins.
        /// </summary>
        [UnitOfWork]
        public virtual Task<int> CalculateCycleCountersAsync()
        {
            return ExecuteProcedureAsync("CalculateCycleCounters");
        }

        [UnitOfWork]
        public virtual Task<int> CalculateAutomaticCycleOwnerCountersAsync()
        {
            return ExecuteProcedureAsync("CalculateAutomaticCycleOwnerCounters");
        }

        private async Task<int> ExecuteProcedureAsync(string procedureName)
        {
            var database = _dbContextProvider.GetDbContext().Database;
            // If EF already holds the connection open, this open and the close below only adjust
            // its open count.
            await database.OpenConnectionAsync();
            try
            {
                using var command = database.GetDbConnection().CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = procedureName;
                // Enlisting the command in the unit of work's transaction makes the procedure's
                // changes commit or roll back with the rest. The value is null when no transaction
                // is open.
                command.Transaction = database.CurrentTransaction?.GetDbTransaction();
                // For stored procedures the provider's count can be -1 when the procedure
                // suppresses row counts.
                return await command.ExecuteNonQueryAsync();
            }
            finally
            {
                // Runs in finally, so a failing procedure still releases this open.
                await database.CloseConnectionAsync();
            }
        }
    }
}
