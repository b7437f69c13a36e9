using System;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// Raw data access over the connection of a ComplianceDbContext, made when first used.
    /// </summary>
    public class SqlServerApi
    {
        private readonly Func<ComplianceDbContext> _dbContextFactory;
        private ComplianceDbContext _dbContext;

        public SqlServerApi(Func<ComplianceDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        public ComplianceDbContext DbContext => _dbContext ??= _dbContextFactory();

        public static SqlServerApi GetSqlServerApi(string connectionString)
        {
            return new SqlServerApi(() => new ComplianceDbContext(new DbContextOptionsBuilder<ComplianceDbContext>().UseNpgsql(connectionString).Options));
        }
    }
}
