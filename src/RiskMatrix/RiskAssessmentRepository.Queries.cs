/*
 * Counts the entities that the given risk matrices assessed in a period, grouped by the level of
 * each entity's latest assessment, on PostgreSQL through a raw DbCommand. The SQL is built first,
 * with an optional join that limits it to one person type, and its parameters are then added to
 * match it. The rows read become chart data, followed by a closing total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore;
using Castle.Core.Logging;
using Peltafen.Compliance.Chart;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentRepository
    {
        public RiskAssessmentRepository(IDbContextProvider<ComplianceDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        public ILogger Logger { get; set; } = NullLogger.Instance;

        /// <summary>
        /// The entities the matrices assessed in the period (of that person type, when given), counted by the level of
        /// their latest assessment by each matrix, and their total as "totalEvaluados".
        /// </summary>
        private static async Task<List<ChartData>> ReadClientsCountByRiskAsync(DbCommand cmd, int tenantId, int? personTypeId, DateTime from, DateTime to, int[] riskMatrixIds)
        {
            // DISTINCT ON with ORDER BY CreationTime DESC keeps only the latest assessment for
            // each matrix and entity, so an entity assessed twice by one matrix counts once, at
            // its latest level. A null level is counted under an empty name.
            cmd.CommandText = "SELECT COALESCE(a.\"Output\", ''), COUNT(*) FROM ("
                + " SELECT DISTINCT ON (r.\"MatrixConfigurationId\", r.\"EntityId\") r.\"Output\" FROM \"RiskAssessments\" r"
                + (personTypeId == null ? string.Empty
                    : " JOIN base_persons p ON p.id = COALESCE(r.\"PersonId\", (SELECT c.\"PersonId\" FROM \"Customers\" c WHERE c.\"Id\" = r.\"CustomerId\"),"
                    + " (SELECT s.\"PersonId\" FROM \"Suppliers\" s WHERE s.\"Id\" = r.\"SupplierId\")) AND p.\"TipoPersonaId\" = @personTypeId")
                + " WHERE r.\"TenantId\" = @tenantId AND r.\"CreationTime\" BETWEEN @from AND @to AND r.\"MatrixConfigurationId\" = ANY(@matrixIds)"
                + " ORDER BY r.\"MatrixConfigurationId\", r.\"EntityId\", r.\"CreationTime\" DESC) a GROUP BY a.\"Output\"";
            AddParameter(cmd, "@tenantId", tenantId);
            // This parameter is added only when the join that uses it is in the SQL.
            if (personTypeId != null)
            {
                AddParameter(cmd, "@personTypeId", personTypeId);
            }

            AddParameter(cmd, "@from", from);
            AddParameter(cmd, "@to", to);
            // The array is matched with ANY. BETWEEN includes both from and to.
            AddParameter(cmd, "@matrixIds", riskMatrixIds);
            // The connection is opened only when needed, so a connection that is already open is
            // reused as it is.
            if (cmd.Connection.State != ConnectionState.Open)
            {
                await cmd.Connection.OpenAsync();
            }

            var result = new List<ChartData>();
            var total = 0;
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    result.Add(new ChartData { Name = reader.GetString(0), Value = Convert.ToInt32(reader.GetValue(1)) });
                    // For example, rows "Alto" 3 and "Bajo" 5 give a total of 8.
                    total += result[^1].Value;
                }
            }

            // The total always comes last, and is 0 when nothing was assessed.
            result.Add(new ChartData { Name = "totalEvaluados", Value = total });
            return result;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
