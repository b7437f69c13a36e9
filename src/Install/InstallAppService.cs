/*
 * Serves first-run installation. It reports whether the configured database can be reached, offers
 * the site URL and the active languages, and performs setup. Setup first checks IsSetUp, then runs
 * the seeder with the admin password, then sets the default language if one was given. Every
 * database look goes through UsingDbContext, which resolves a context for the default connection
 * string and always hands it back to the container.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.EntityFrameworkCore;
using Abp.Localization;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.EntityFrameworkCore.Seed;
using Peltafen.Compliance.Install.Dto;

namespace Peltafen.Compliance.Install
{
    /// <summary>
    /// Sets up the configured database once: creates and seeds it with the given host admin password,
    /// then stores the default language. A database that is set up already is left alone.
    /// </summary>
    public class InstallAppService : ComplianceAppServiceBase, IInstallAppService
    {
        private readonly IIocResolver _iocResolver;
        private readonly IAbpStartupConfiguration _startupConfiguration;
        private readonly IDbContextResolver _dbContextResolver;
        private readonly ILanguageManager _languageManager;

        public InstallAppService(
            IIocResolver iocResolver,
            IAbpStartupConfiguration startupConfiguration,
            IDbContextResolver dbContextResolver,
            ILanguageManager languageManager)
        {
            _iocResolver = iocResolver;
            _startupConfiguration = startupConfiguration;
            _dbContextResolver = dbContextResolver;
            _languageManager = languageManager;
        }

        /// <summary>
        /// Filled by property injection. When it is null, the site URL comes back null instead of
        /// throwing.
        /// </summary>
        public IConfiguration AppConfiguration { get; set; }

        public async Task Setup(InstallDto input)
        {
            // The check must come before seeding. A database that is reachable but has no tables
            // or no host user counts as not set up, so it is seeded again.
            if (IsSetUp())
            {
                throw new UserFriendlyException(L("SetupIsAlreadyDone"));
            }

            SeedHelper.SeedDb(_iocResolver, _startupConfiguration.DefaultNameOrConnectionString, input.AdminPassword);

            // A null or empty language leaves the application's default language setting as it is.
            if (!string.IsNullOrEmpty(input.DefaultLanguage))
            {
                await SettingManager.ChangeSettingForApplicationAsync(LocalizationSettingNames.DefaultLanguage, input.DefaultLanguage);
            }
        }

        public AppSettingsJsonDto GetAppSettingsJson()
        {
            return new AppSettingsJsonDto
            {
                ServerSiteUrl = AppConfiguration?["Urls"],
                Languages = _languageManager.GetActiveLanguages().Select(l => new NameValue(l.DisplayName, l.Name)).ToList()
            };
        }

        public CheckDatabaseOutput CheckDatabase()
        {
            // CanConnect makes a real connection attempt. False covers both a missing database and
            // an unreachable server.
            return new CheckDatabaseOutput { IsDatabaseExist = UsingDbContext(context => context.Database.CanConnect()) };
        }

        /// <summary>
        /// Set up means the database is there and holds the host admin.
        /// </summary>
        private bool IsSetUp()
        {
            // The checks short-circuit in order: no connection, no tables, or no user with a null
            // tenant id each mean not set up. IgnoreQueryFilters lets host users be seen despite
            // the tenant filters.
            return CheckDatabase().IsDatabaseExist && UsingDbContext(context =>
                context.GetService<IRelationalDatabaseCreator>().HasTables() &&
                context.Users.IgnoreQueryFilters().Any(u => u.TenantId == null));
        }

        private T UsingDbContext<T>(System.Func<ComplianceDbContext, T> func)
        {
            var context = _dbContextResolver.Resolve<ComplianceDbContext>(_startupConfiguration.DefaultNameOrConnectionString, null);
            try
            {
                return func(context);
            }
            finally
            {
                // Release runs in finally, so the context goes back to the container even when
                // func throws.
                _iocResolver.Release(context);
            }
        }
    }
}
