// Stand-in for Abp.EntityFrameworkCore's configuration: how each DbContext type gets its options.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Abp.Configuration.Startup;
using Microsoft.EntityFrameworkCore;

namespace Abp.EntityFrameworkCore
{
    public class AbpDbContextConfiguration<TDbContext> where TDbContext : DbContext
    {
        public AbpDbContextConfiguration(string connectionString, DbConnection existingConnection)
        {
            ConnectionString = connectionString;
            ExistingConnection = existingConnection;
            DbContextOptions = new DbContextOptionsBuilder<TDbContext>();
        }

        public string ConnectionString { get; }

        public DbConnection ExistingConnection { get; }

        public DbContextOptionsBuilder<TDbContext> DbContextOptions { get; }
    }

    public class AbpEfCoreConfiguration
    {
        /// <summary>
        /// Option builders live in this dictionary and run again on each BuildOptions call. ABP's
        /// AddDbContext instead registers a configurer for the context type in the IoC container,
        /// where its DbContext resolver finds it.
        /// </summary>
        private readonly Dictionary<Type, Func<string, DbConnection, DbContextOptions>> _optionBuilders = new();

        public void AddDbContext<TDbContext>(Action<AbpDbContextConfiguration<TDbContext>> action) where TDbContext : DbContext
        {
            _optionBuilders[typeof(TDbContext)] = (connectionString, existingConnection) =>
            {
                var configuration = new AbpDbContextConfiguration<TDbContext>(connectionString, existingConnection);
                action(configuration);
                return configuration.DbContextOptions.Options;
            };
        }

        public DbContextOptions BuildOptions(Type dbContextType, string connectionString, DbConnection existingConnection)
        {
            if (!_optionBuilders.TryGetValue(dbContextType, out var build))
            {
                throw new AbpException("No DbContext options are configured for " + dbContextType.AssemblyQualifiedName);
            }

            return build(connectionString, existingConnection);
        }
    }

    public static class AbpEfCoreConfigurationExtensions
    {
        public static AbpEfCoreConfiguration AbpEfCore(this IModuleConfigurations configurations)
        {
            return configurations.AbpConfiguration.Get<AbpEfCoreConfiguration>();
        }
    }
}
