/*
 * Reads chart data of client counts per risk over a date range and a set of matrices. Both methods
 * run ReadClientsCountByRiskAsync on a command created from the EF context's own connection. Each
 * then moves the 'totalEvaluados' entry to the front and closes the connection in finally.
 */
using Abp.Dependency;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Chart;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.RiskMatrix.Operational;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentRepository : ComplianceRepositoryBase<RiskAssessment, long>
    {
        public async Task<ChartData[]> GetClientsCountByRiskChartDataAsync(int tenantId, DateTime f, DateTime t, int[] riskMatrixIds)
        {
            var cmd = Context.Database.GetDbConnection().CreateCommand();

            var retVal = new List<ChartData>();
            try
            {
                // Passes null where the other method passes a person type id.
                retVal = await ReadClientsCountByRiskAsync(cmd, tenantId, null, f, t, riskMatrixIds);

                var resultName = "totalEvaluados";
                // OrderBy on a bool puts false first and is stable, so [low, totalEvaluados, high]
                // becomes [totalEvaluados, low, high].
                retVal = retVal.OrderBy(x => x.Name != resultName).ToList();
                return retVal.ToArray();
                
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                // The bare throw keeps the original stack trace; only the message is logged.
                throw;
            }
            finally
            {
                // Closing in finally releases the connection even when reading fails.
                await cmd.Connection.CloseAsync();
            }
        }

        public async Task<ChartData[]> GetClientsCountByRiskAndPersonTypeChartDataAsync(int tenantId, int personTypeId, DateTime f, DateTime t, int[] riskMatrixIds)
        {
            var cmd = Context.Database.GetDbConnection().CreateCommand();

            var retVal = new List<ChartData>();
            try
            {
                await cmd.Connection.OpenAsync();

                retVal = await ReadClientsCountByRiskAsync(cmd, tenantId, personTypeId, f, t, riskMatrixIds);

                var resultName = "totalEvaluados";
                retVal = retVal.OrderBy(x => x.Name != resultName).ToList();

                return retVal.ToArray();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                throw;
            }
            finally
            {
                await cmd.Connection.CloseAsync();
            }
        }
    }
}
