/*
 * Repository for TaskStatus records. Its shown query calls a stored procedure on the context's own
 * connection to list the friendly names of tasks, optionally for one tenant, and returns an empty
 * array on any failure.
 */
using System.Linq;
using System.Data;
using System.Transactions;
using Abp;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;
using Peltafen.Compliance.EntityFrameworkCore;
using System.Collections.Generic;
using TX = System.Threading.Tasks;
using System.Data.Common;

namespace Peltafen.Compliance.Agent
{
    public partial class TaskStatusRepository : ComplianceRepositoryBase<TaskStatus, string>
    {
        public async TX.Task<string[]> GetAllAvailableTaskFriendlyNamesAsync(int? tenantId)
        {
            try
            {
                // Works on the DbContext behind the repository so the raw command shares its
                // connection.
                ComplianceDbContext context = GetAll().GetDbContext();
                {
                    List<string> result = new();
                    DbConnection connection = context.Database.GetDbConnection();
                    await connection.OpenAsync();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "USP_TaskStatus_GetFriendlyNamesListForFiltering";
                        if (tenantId.HasValue)
                        {
                            // With no tenant id the parameter is omitted entirely rather than sent
                            // as NULL.
                            command.Parameters.Add(new SqlParameter("@TenantId", tenantId));
                        }
                        using (DbDataReader reader = await command.ExecuteReaderAsync())
                        {
                            while (reader.Read())
                            {
                                // Reads only the first column as a string; a NULL value makes
                                // GetString throw, which the catch turns into an empty result.
                                result.Add(reader.GetString(0));
                            }
                        }
                    }
                    return result.ToArray();
                }
            }
            catch (Exception)
            {
                // Any error, whether opening, executing or reading, yields an empty array instead
                // of an exception.
                return new string[0] { };
            }
        }
    }
}
