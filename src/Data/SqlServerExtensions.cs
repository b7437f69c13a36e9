/*
 * Extensions that run ADO.NET commands for an EF Core database. One overload returns an
 * affected-row count; the others return a generated key read from the command's result rows.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;
using System.Data.Common;

namespace Peltafen.Compliance.Data
{
    public static class SqlServerExtensions
    {
        /// <summary>
        /// The command runs on its own connection, which must already be open.
        /// </summary>
        public static int ExecuteCommand(this DatabaseFacade database, DbCommand command)
        {
            return command.ExecuteNonQuery();
        }

        public static TPrimaryKey ExecuteCommandAndGetId<TPrimaryKey>(this DatabaseFacade database, DbCommand command)
        {
            // Opens the context's connection first, then reads the key through
            // ExecuteNonQueryAndGetId.
            database.OpenConnection();
            return command.ExecuteNonQueryAndGetId<TPrimaryKey>();
        }

        /// <summary>
        /// The command must be a SqlCommand, or the cast throws. The key is the first column of the
        /// last row filled; with three rows, row index 2 is used, and with no rows the result is
        /// default(TPrimaryKey).
        /// </summary>
        public static TPrimaryKey ExecuteNonQueryAndGetId<TPrimaryKey>(this DbCommand command)
        {
            var dataSet = new DataSet { EnforceConstraints = false };
            var count = new SqlDataAdapter((SqlCommand)command).Fill(dataSet, "Result");
            return count > 0
                ? (TPrimaryKey)dataSet.Tables["Result"].Rows[count - 1].ItemArray[0]
                : default;
        }
    }
}
