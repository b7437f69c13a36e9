/*
 * Covers the settings services by writing through a service, reading back through the same service
 * and comparing. Host settings, host module settings, tenant system settings and the install
 * service are covered. The first test also rebuilds the user manager's options to show that saved
 * password rules take effect. The base class logs in as the Default tenant admin, so host tests
 * switch to the host admin first. One test swaps sides to show that each side is refused the
 * other's settings.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.UI;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Configuration.Host;
using Peltafen.Compliance.Configuration.Host.AppSettingsDtos;
using Peltafen.Compliance.Install;
using Peltafen.Compliance.Install.Dto;
using Peltafen.Compliance.Settings;
using Xunit;

namespace Peltafen.Compliance.Tests.Configuration
{
    public class SettingsTests : ComplianceTestBase
    {
        [Fact]
        public async Task Host_settings_are_stored_and_read_back_and_the_password_rules_reach_the_user_manager()
        {
            LoginAsHostAdmin();
            var service = Resolve<IHostSettingsAppService>();
            // The full settings object is read, partly changed and sent back whole, so sections
            // left untouched keep their stored values.
            var settings = await service.GetAllSettings();
            settings.General.Timezone = "Europe/Madrid";
            settings.TenantManagement.DefaultEdition = 1;
            settings.UserManagement.IsCookieConsentEnabled = true;
            settings.UserManagement.SessionTimeOutSettings.TimeOutSecond = 900;
            settings.Email.Smtp.Host = "smtp.local";
            settings.Security.PasswordComplexity.RequiredLength = 8;
            settings.Billing.LegalName = "Peltafen SL";
            settings.OtherSettings.IsQuickThemeSelectEnabled = true;
            settings.ExternalLoginProviderSettings.Google.ClientId = "gid";

            await service.UpdateAllSettings(settings);
            var read = await service.GetAllSettings();
            var userManager = Resolve<UserManager>();
            // Rebuilds the user manager's options inside a unit of work after the update, so
            // RequiredLength below can reflect the stored password complexity.
            await WithUnitOfWorkAsync(() => userManager.InitializeOptionsAsync(null));

            // IsQuickThemeSelectEnabled was set under OtherSettings but is read back under
            // UserManagement.
            Assert.Equal(("Europe/Madrid", 1, true, true), (read.General.Timezone, read.TenantManagement.DefaultEdition, read.UserManagement.IsCookieConsentEnabled, read.UserManagement.IsQuickThemeSelectEnabled));
            Assert.Equal((900, "smtp.local", "Peltafen SL", "gid"), (read.UserManagement.SessionTimeOutSettings.TimeOutSecond, read.Email.Smtp.Host, read.Billing.LegalName, read.ExternalLoginProviderSettings.Google.ClientId));
            Assert.Equal(8, userManager.Options.Password.RequiredLength);
        }

        [Fact]
        public async Task Host_module_settings_are_stored_and_read_back()
        {
            LoginAsHostAdmin();
            var service = Resolve<IHostAppSettingsApplicationService>();

            // All three module sections are sent in one update and checked together below.
            await service.UpdateSettings(new AppSettingsEditDto
            {
                AgentModuleSettings = new AgentModuleSettingsEditDto { IsEnabled = true },
                DataModuleSettings = new DataModuleSettingsEditDto { DataProvider = "Api", KeepInCache = true, ObtainFrom = "Core" },
                ZohoEditorSettings = new ZohoEditorSettingsEditDto { IsEnabled = true, ApiKey = "k", ServiceUrl = "https://zoho.local" }
            });
            var read = await service.GetSettings();

            Assert.Equal((true, "Api", true, "k"), (read.AgentModuleSettings.IsEnabled, read.DataModuleSettings.DataProvider, read.DataModuleSettings.KeepInCache, read.ZohoEditorSettings.ApiKey));
        }

        [Fact]
        public async Task A_tenant_keeps_its_system_settings_and_the_host_and_tenant_settings_are_refused_across_sides()
        {
            var service = Resolve<ISystemSettingsApplicationService>();

            // Options are read before the update because TenantAdmins[0] supplies the admin user
            // id that is stored.
            var options = await service.GetOptions();
            var defaults = await service.GetSettings();
            await service.UpdateSystemSettings(new SystemSettingsEditDto { FirstDayOfWeek = FirstDaysOfWeek.Monday, TenantAdminUserId = options.TenantAdmins[0].Value });
            var read = await service.GetSettings();

            Assert.Equal(new[] { "Sunday", "Monday" }, options.FirstDaysOfWeekOptions.Select(o => o.DisplayText));
            // The only tenant admin offered is the logged-in user, whose display text is expected
            // to be "admin admin".
            Assert.Equal(("admin admin", AbpSession.UserId), (options.TenantAdmins.Single().Name, (long?)options.TenantAdmins.Single().Value));
            // Before any update the first day of the week reads as Sunday.
            Assert.Equal(FirstDaysOfWeek.Sunday, defaults.FirstDayOfWeek);
            Assert.Equal((FirstDaysOfWeek.Monday, AbpSession.UserId), (read.FirstDayOfWeek, read.TenantAdminUserId));
            LoginAsHostAdmin();
            // The tenant's system settings service is refused to the host admin.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.GetSettings());
            LoginAsDefaultTenantAdmin();
            // The host settings service is refused to the tenant admin.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => Resolve<IHostSettingsAppService>().GetAllSettings());
        }

        [Fact]
        public async Task The_install_checks_the_configured_database_and_refuses_a_second_setup()
        {
            var service = Resolve<IInstallAppService>();

            // The base class has already created the database, so the check finds it.
            Assert.True(service.CheckDatabase().IsDatabaseExist);
            Assert.Equal("en", service.GetAppSettingsJson().Languages.Single().Value);
            // Setup on the already seeded database is refused with a UserFriendlyException,
            // although only AdminPassword is filled in.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.Setup(new InstallDto { AdminPassword = "x" }));
        }
    }
}
