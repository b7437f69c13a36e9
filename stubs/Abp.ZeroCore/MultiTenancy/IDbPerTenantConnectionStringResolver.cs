// Stand-in for Abp.Zero.Common's per-tenant connection string resolver: the resolver of the
// connection string of a tenant's database.
using Abp.Domain.Uow;

namespace Abp.MultiTenancy
{
    public interface IDbPerTenantConnectionStringResolver : IConnectionStringResolver
    {
    }
}
