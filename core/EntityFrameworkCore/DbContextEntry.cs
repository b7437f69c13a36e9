/*
 * Bundles a context resolved for a connection with the multitenancy side it was made for. Callers
 * holding several contexts can then tell host contexts from tenant contexts.
 */
using System.Data.Common;
using Abp.EntityFrameworkCore;
using Abp.MultiTenancy;

namespace Peltafen.Compliance.EntityFrameworkCore
{
    /// <summary>
    /// A context made for a given connection string, with the side it was made for.
    /// </summary>
    public class DbContextEntry
    {
        public ComplianceDbContext DbContextObject { get; set; }

        public MultiTenancySides MultiTenancySide { get; set; }
    }

    public static class DbContextResolverExtensions
    {
        /// <summary>
        /// Passes both the connection string and the existing connection to ABP's resolver. The
        /// side is only recorded as given and is never checked against the connection.
        /// </summary>
        public static DbContextEntry GetDbContextEntry<TDbContext>(this IDbContextResolver resolver, DbConnection existingConnection, string connectionString, MultiTenancySides multiTenancySide)
            where TDbContext : ComplianceDbContext
        {
            return new DbContextEntry
            {
                DbContextObject = resolver.Resolve<TDbContext>(connectionString, existingConnection),
                MultiTenancySide = multiTenancySide
            };
        }
    }
}
