/*
 * Reads and writes Numerator rows with Dapper over the database connection of the EF Core context.
 * Each operation has an overload that takes the context; it wraps the context in a SqlServerApi
 * and hands off to the SqlServerApi overload. SQL text comes from Numerator's own builders, whose
 * tasks are waited on through Result.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using Abp.Linq.Extensions;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Commons
{
    public static class CommonsExtensions
    {
        public static void CreateOrUpdateNumerator(this Numerator numerator, ComplianceDbContext cntx) =>
            CreateOrUpdateNumerator(numerator, new SqlServerApi(delegate { return cntx; }));

        public static void CreateOrUpdateNumerator(this Numerator numerator, SqlServerApi dbapi)
        {
            var connection = dbapi.DbContext.Database.GetDbConnection();
            {
                // The connection is opened here only if it is closed, and it is left open
                // afterwards.
                if (connection.State.Equals(ConnectionState.Closed)) { connection.Open(); }
                // The numerator object itself supplies the parameter values, so its property names
                // must match the placeholders in the merge SQL.
                connection.Execute(numerator.ToMergeSqlString().Result, numerator);
            }
        }

        public static Numerator GetNextNumerator(this ComplianceDbContext cntx, int tenantId, string numeratorId) =>
            GetNextNumerator(new SqlServerApi(delegate { return cntx; }), tenantId, numeratorId);

        public static Numerator GetNextNumerator(this SqlServerApi dbapi, int tenantId, string numeratorId)
        {
            Numerator result = default(Numerator);
            var connection = dbapi.DbContext.Database.GetDbConnection();
            {
                if (connection.State.Equals(ConnectionState.Closed)) { connection.Open(); }
                // The query is parameterized with TenantId and NumeratorId. FirstOrDefault returns
                // null when no row matches and the first row when several match.
                result = connection.Query<Numerator>(new Numerator(tenantId, numeratorId).ToSelectSqlString(Numerator.DefaultLookupFilter).Result, new { TenantId = tenantId, NumeratorId = numeratorId }).FirstOrDefault();
            }
            return result;
        }
    }
}
