using System;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    public static class DataExtensions
    {
        /// <summary>
        /// The context a repository's table belongs to.
        /// </summary>
        public static ComplianceDbContext GetDbContext<TEntity>(this IQueryable<TEntity> table)
        {
            return (ComplianceDbContext)((IInfrastructure<IServiceProvider>)table).Instance.GetRequiredService<ICurrentDbContext>().Context;
        }

        /// <summary>
        /// The command's text followed by one line for each parameter.
        /// </summary>
        public static string ToSql(this IDbCommand command)
        {
            return string.Join("\n", new[] { command.CommandText }.Concat(command.Parameters.Cast<IDataParameter>().Select(p => $"{p.ParameterName} = {p.Value}")));
        }
    }
}
