/*
 * Defines five application settings with ABP's setting system: theme, logo, the Google
 * Authenticator switch, the GDPR export format and people sharing between Empresas. Each name
 * comes from AppSettings.
 */
using System.Collections.Generic;
using Abp.Configuration;

namespace Peltafen.Compliance.Configuration
{
    public class AppSettingProvider : SettingProvider
    {
        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            // Theme lists all three scopes, so a user can override the tenant and host value.
            // CollectedDataFormat passes no scopes, so it takes the library's default Application
            // scope and only the host can change it. Only the theme and the Google Authenticator
            // switch set isVisibleToClients.
            return new[]
            {
                new SettingDefinition(AppSettings.UiManagement.Theme, AppConsts.DefaultTheme,
                    scopes: SettingScopes.Application | SettingScopes.Tenant | SettingScopes.User, isVisibleToClients: true),
                new SettingDefinition(AppSettings.UserManagement.EnableGoogleAuthenticator, "false",
                    scopes: SettingScopes.Application | SettingScopes.Tenant, isVisibleToClients: true),
                new SettingDefinition(AppSettings.Gdpr.CollectedDataFormat, "zip"),
                new SettingDefinition(AppSettings.UiManagement.Logo, string.Empty, scopes: SettingScopes.Application | SettingScopes.Tenant),
                new SettingDefinition(AppSettings.People.SharePeopleBetweenEmpresas, "false", scopes: SettingScopes.Application | SettingScopes.Tenant)
            };
        }
    }
}
