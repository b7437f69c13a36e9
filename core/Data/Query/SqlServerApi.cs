using System.Data;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// Runs SQL over the connection of a ComplianceDbContext made for a connection string.
    /// </summary>
    public class SqlServerApi
    {
        private readonly ComplianceDbContext _dbContext;

        public SqlServerApi(string connectionString)
        {
            _dbContext = IocManager.Instance.Resolve<IDbContextResolver>().Resolve<ComplianceDbContext>(connectionString, null);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql)
        {
            var connection = _dbContext.Database.GetDbConnection();
            var opened = connection.State != ConnectionState.Open;
            if (opened)
            {
                await connection.OpenAsync();
            }

            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                return await command.ExecuteNonQueryAsync();
            }
            finally
            {
                if (opened)
                {
                    await connection.CloseAsync();
                }
            }
        }
    }
}
