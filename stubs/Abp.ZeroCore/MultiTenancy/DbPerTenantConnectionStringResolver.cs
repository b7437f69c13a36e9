// Stand-in for Abp.Zero's per-tenant connection string resolver: a tenant with a connection string of its own
// is served from that database; the host and every other tenant from the default one.
using System.Threading;
using Abp.Configuration.Startup;
using Abp.Domain.Uow;
using Abp.Runtime.Session;

namespace Abp.MultiTenancy
{
    public class DbPerTenantConnectionStringResolveArgs : ConnectionStringResolveArgs
    {
        public DbPerTenantConnectionStringResolveArgs(int? tenantId, MultiTenancySides? multiTenancySide = null)
            : base(multiTenancySide)
        {
            TenantId = tenantId;
        }

        public int? TenantId { get; set; }
    }

    public interface IDbPerTenantConnectionStringResolver : IConnectionStringResolver
    {
        string GetNameOrConnectionString(DbPerTenantConnectionStringResolveArgs args);
    }

    public class DbPerTenantConnectionStringResolver : DefaultConnectionStringResolver, IDbPerTenantConnectionStringResolver
    {
        private readonly ICurrentUnitOfWorkProvider _currentUnitOfWorkProvider;
        private readonly IAbpSession _abpSession;
        private readonly ITenantCache _tenantCache;

        // The tenant is read from the host database, so the lookups made while reading it resolve to the default.
        private static readonly AsyncLocal<bool> ReadingTenant = new AsyncLocal<bool>();

        public DbPerTenantConnectionStringResolver(
            IAbpStartupConfiguration configuration,
            ICurrentUnitOfWorkProvider currentUnitOfWorkProvider,
            IAbpSession abpSession,
            ITenantCache tenantCache)
            : base(configuration)
        {
            _currentUnitOfWorkProvider = currentUnitOfWorkProvider;
            _abpSession = abpSession;
            _tenantCache = tenantCache;
        }

        public override string GetNameOrConnectionString(ConnectionStringResolveArgs args)
        {
            if (args is DbPerTenantConnectionStringResolveArgs tenantArgs)
            {
                return GetNameOrConnectionString(tenantArgs);
            }

            var tenantId = _currentUnitOfWorkProvider.Current != null ? _currentUnitOfWorkProvider.Current.GetTenantId() : _abpSession.TenantId;
            return GetNameOrConnectionString(new DbPerTenantConnectionStringResolveArgs(tenantId, args.MultiTenancySide));
        }

        public string GetNameOrConnectionString(DbPerTenantConnectionStringResolveArgs args)
        {
            if (args.MultiTenancySide == MultiTenancySides.Host || !args.TenantId.HasValue || ReadingTenant.Value)
            {
                return base.GetNameOrConnectionString(args);
            }

            string connectionString;
            ReadingTenant.Value = true;
            try
            {
                // An id with no tenant gives null here and falls back to the default connection;
                // ABP's resolver reads through TenantCache.Get, which throws for an unknown
                // tenant.
                connectionString = _tenantCache.GetOrNull(args.TenantId.Value)?.ConnectionString;
            }
            finally
            {
                ReadingTenant.Value = false;
            }

            return string.IsNullOrEmpty(connectionString) ? base.GetNameOrConnectionString(args) : connectionString;
        }
    }
}
