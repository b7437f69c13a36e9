/*
 * Gives each test its own PostgreSQL database. The first Create call builds a template database
 * once, by booting the test module and seeding it. Every later database is cloned from that
 * template under a random name. Current remembers the last database prepared, and Drop removes a
 * database even while connections are open. All administrative SQL runs against the postgres
 * maintenance database.
 */
using System;
using System.IO;
using Abp;
using Abp.Dependency;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Seed;

namespace Peltafen.Compliance.Tests
{
    /// <summary>
    /// Each test gets its own database, copied from a template that is created and seeded once per run.
    /// </summary>
    public static class TestDatabase
    {
        private const string TemplateName = "compliance_test_template";
        /// <summary>
        /// Lazy in its default mode builds the template once even when several tests call Create at
        /// the same time.
        /// </summary>
        private static readonly Lazy<bool> Template = new(CreateTemplate);

        static TestDatabase()
        {
            // Npgsql reads this once, at its first use, which here comes before the core module sets it.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        /// <summary>
        /// Environment variables are added after the JSON file, so they override its values, for
        /// example ConnectionStrings__Default.
        /// </summary>
        public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddEnvironmentVariables()
            .Build();

        public static string Current { get; private set; }

        /// <summary>
        /// The seeded admin password; the web tests log in with it as well.
        /// </summary>
        public static string AdminPassword => Configuration["App:DefaultAdminPassword"];

        public static string Create()
        {
            // Forces the template to exist before it is cloned; the bool value itself is unused.
            _ = Template.Value;
            // The "N" format gives 32 lowercase hex digits with no hyphens, so the name works
            // unquoted in SQL.
            var name = "compliance_test_" + Guid.NewGuid().ToString("N");
            Execute($"CREATE DATABASE {name} TEMPLATE {TemplateName}");
            return Current = ConnectionString(name);
        }

        public static void Drop(string connectionString)
        {
            // Closes idle pooled connections first; WITH (FORCE) then ends any that remain, so the
            // drop does not fail on open sessions.
            NpgsqlConnection.ClearAllPools();
            Execute($"DROP DATABASE IF EXISTS {new NpgsqlConnectionStringBuilder(connectionString).Database} WITH (FORCE)");
        }

        /// <summary>
        /// A context outside any unit of work, so no tenant or soft-delete filter applies.
        /// </summary>
        public static T UsingDbContext<T>(string connectionString, Func<ComplianceDbContext, T> func)
        {
            using var context = new ComplianceDbContext(new DbContextOptionsBuilder<ComplianceDbContext>().UseNpgsql(connectionString).Options);
            return func(context);
        }

        /// <summary>
        /// Drops any template left by an earlier run, then seeds a fresh one. Pools are cleared at
        /// the end because PostgreSQL will not clone a template while connections to it are open.
        /// </summary>
        private static bool CreateTemplate()
        {
            Drop(ConnectionString(TemplateName));
            Current = ConnectionString(TemplateName);
            // A new IocManager keeps this one-time bootstrap in its own container.
            using (var bootstrapper = AbpBootstrapper.Create<ComplianceTestModule>(options => options.IocManager = new IocManager()))
            {
                bootstrapper.Initialize();
                SeedHelper.SeedDb(bootstrapper.IocManager, Current, AdminPassword);
            }

            NpgsqlConnection.ClearAllPools();
            return true;
        }

        private static string ConnectionString(string database)
        {
            // Copies the configured default connection and only swaps the database name.
            return new NpgsqlConnectionStringBuilder(Configuration.GetConnectionString("Default")) { Database = database }.ConnectionString;
        }

        private static void Execute(string sql)
        {
            // Runs on the postgres maintenance database because a database cannot be created or
            // dropped from a connection to itself. Pooling is off so the connection truly closes
            // afterwards.
            var builder = new NpgsqlConnectionStringBuilder(Configuration.GetConnectionString("Default")) { Database = "postgres", Pooling = false };
            using var connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            command.ExecuteNonQuery();
        }
    }
}
