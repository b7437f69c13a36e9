// Stand-in for Abp.EntityFrameworkCore's DbContext resolver: builds a context from the IoC
// container with options for the given connection string or open connection.
using System.Data.Common;
using Abp.Dependency;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore
{
    public interface IDbContextResolver
    {
        TDbContext Resolve<TDbContext>(string connectionString, DbConnection existingConnection) where TDbContext : DbContext;
    }

    public class DbContextResolver : IDbContextResolver
    {
        private readonly IIocResolver _iocResolver;
        private readonly AbpEfCoreConfiguration _configuration;

        public DbContextResolver(IIocResolver iocResolver, AbpEfCoreConfiguration configuration)
        {
            _iocResolver = iocResolver;
            _configuration = configuration;
        }

        public TDbContext Resolve<TDbContext>(string connectionString, DbConnection existingConnection) where TDbContext : DbContext
        {
            var options = _configuration.BuildOptions(typeof(TDbContext), connectionString, existingConnection);
            return _iocResolver.Resolve<TDbContext>(new { options });
        }
    }
}
