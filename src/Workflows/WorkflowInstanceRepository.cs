/*
 * Lists the event types found in a tenant's workflow instances, for the event-type filter of a
 * leader's inbox or a user's inbox. Both methods run raw SQL Server text on the EF context's own
 * connection and current transaction. They keep instances of the session tenant that
 * dbo.CheckLevelPermission accepts for the given organization unit, and return distinct name and
 * id pairs ordered by name. The user variant also keeps only instances with a job assigned to the
 * given user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Abp;
using Abp.EntityFrameworkCore;
using Abp.MultiTenancy;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Repositories;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Workflows
{
    public class WorkflowInstanceRepository : ComplianceRepositoryBase<WorkflowInstance, string>
    {
        public async Task<List<NameValue>> GetAvailableEventTypesForFilteringLeaderInboxAsync(long organizationUnitId)
        {
            var list = new List<NameValue>();

            var dbContext = this.GetContext();
            var cnn = dbContext.Database.GetDbConnection();
            // The connection is opened explicitly, unless the unit of work or an earlier query has
            // opened it, because the command is created straight from the DbConnection, outside EF
            // query execution; it runs in the unit of work's transaction.
            if (cnn.State != ConnectionState.Open)
                await cnn.OpenAsync();

            var cmd = dbContext.Database.GetDbConnection().CreateCommand();
            cmd.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            // TOP 100 PERCENT is what lets SQL Server accept the ORDER BY inside the derived
            // table; the outer order by 1 sorts the result by event type name.
            cmd.CommandText = $@"SELECT DISTINCT etype.Name, etype.Id from (SELECT DISTINCT TOP 100 PERCENT INS.ID, INS.EventTypeId FROM dbo.WorkflowInstances AS INS 
                              WHERE INS.TenantId = @tenantId
                                   AND dbo.CheckLevelPermission(@organizationUnitId, @tenantId, INS.WorkflowDefinitionId) = 1 
                                  ORDER BY ins.Id DESC) as insts (Id, EventTypeId)
                              inner join EventTypes as eType on etype.Id = insts.EventTypeId
                              order by 1";
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 120; // 2 minutes

            // The long id is sent as a 32-bit Int parameter, so it must fit in Int32; the tenant
            // comes from the session, not from the caller.
            cmd.Parameters.Add(new SqlParameter("@organizationUnitId", SqlDbType.Int) { Value = organizationUnitId });
            cmd.Parameters.Add(new SqlParameter("@tenantId", SqlDbType.Int) { Value = this.GetCurrentTenantId() });

            using DbDataReader rdr = await cmd.ExecuteReaderAsync();
            if (rdr.HasRows)
                while (await rdr.ReadAsync())
                {
                    // Both columns are read with GetString, so EventTypes.Id must be a character
                    // column and neither value may be NULL.
                    list.Add(new NameValue(rdr.GetString(0), rdr.GetString(1)));
                }

            return list;
        }

        public async Task<List<NameValue>> GetAvailableEventTypesForFilteringUserInboxAsync(long organizationUnitId, long userId)
        {
            var list = new List<NameValue>();

            var dbContext = this.GetContext();
            var cnn = dbContext.Database.GetDbConnection();
            if (cnn.State != ConnectionState.Open)
                await cnn.OpenAsync();

            var cmd = dbContext.Database.GetDbConnection().CreateCommand();
            cmd.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            // The inner join to AbpOrganizationUnits keeps only jobs whose OrganizationUnitId
            // matches a unit row, and AssigneeID narrows them to the given user.
            cmd.CommandText = $@"SELECT DISTINCT etype.Name, etype.Id from (SELECT DISTINCT TOP 100 PERCENT INS.ID, INS.EventTypeId FROM dbo.WorkflowInstances AS INS 
                              INNER JOIN dbo.Jobs AS JOBS ON JOBS.WorkflowInstanceID = INS.ID
                                Inner join AbpOrganizationUnits as ous on ous.Id = jobs.OrganizationUnitId
                              WHERE INS.TenantId = @tenantId
                                  AND dbo.CheckLevelPermission(@organizationUnitId, @tenantId, INS.WorkflowDefinitionId) = 1
			                      AND JOBS.AssigneeID = @userId
                                  ORDER BY ins.Id DESC) as insts (Id, EventTypeId)
                              inner join EventTypes as eType on etype.Id = insts.EventTypeId
                              order by 1";
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 120; // 2 minutes

            cmd.Parameters.Add(new SqlParameter("@organizationUnitId", SqlDbType.Int) { Value = organizationUnitId });
            cmd.Parameters.Add(new SqlParameter("@tenantId", SqlDbType.Int) { Value = this.GetCurrentTenantId() });
            // userId is also sent as a 32-bit Int and must fit in Int32.
            cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.Int) { Value = userId });

            using DbDataReader rdr = await cmd.ExecuteReaderAsync();
            if (rdr.HasRows)
                while (await rdr.ReadAsync())
                {
                    list.Add(new NameValue(rdr.GetString(0), rdr.GetString(1)));
                }

            return list;
        }
    }
}
