// Stand-in for Abp.Zero's setting definitions: the password complexity and lockout settings the project reads.
using System.Collections.Generic;
using Abp.Configuration;

namespace Abp.Zero.Configuration
{
    public class AbpZeroSettingProvider : SettingProvider
    {
        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            const SettingScopes scopes = SettingScopes.Application | SettingScopes.Tenant;
            // Only these eight settings are defined, while ABP defines more, such as email
            // confirmation and two-factor login, so reading any of those here fails as undefined.
            return new[]
            {
                new SettingDefinition(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequiredLength, "3", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireNonAlphanumeric, "false", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireLowercase, "false", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireUppercase, "false", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.PasswordComplexity.RequireDigit, "false", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.UserLockOut.IsEnabled, "true", scopes: scopes, isVisibleToClients: true),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.UserLockOut.MaxFailedAccessAttemptsBeforeLockout, "5", scopes: scopes),
                new SettingDefinition(AbpZeroSettingNames.UserManagement.UserLockOut.DefaultAccountLockoutSeconds, "300", scopes: scopes)
            };
        }
    }
}
