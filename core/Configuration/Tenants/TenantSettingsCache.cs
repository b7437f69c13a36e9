/*
 * Reads and writes two boolean user-management settings: cookie consent and quick theme selection.
 * Reads go through the setting manager for the current scope. Writes go through ChangeAsync, which
 * stores the value for the session's tenant, or for the whole application when there is no tenant.
 */
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Runtime.Session;

namespace Peltafen.Compliance.Configuration.Tenants
{
    /// <summary>
    /// The cookie consent and quick theme switches of the current tenant, or of the application on the
    /// host side; the setting manager keeps them cached.
    /// </summary>
    public class TenantSettingsCache : ITransientDependency
    {
        /// <summary>
        /// Reads and writes every setting through this manager.
        /// </summary>
        private readonly ISettingManager _settingManager;
        /// <summary>
        /// Its TenantId decides whether a change goes to the tenant or to the application.
        /// </summary>
        private readonly IAbpSession _abpSession;

        public TenantSettingsCache(ISettingManager settingManager, IAbpSession abpSession)
        {
            _settingManager = settingManager;
            _abpSession = abpSession;
        }

        public Task<bool> IsCookieConsentEnabledAsync()
        {
            return _settingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.IsCookieConsentEnabled);
        }

        public Task<bool> IsQuickThemeSelectEnabledAsync()
        {
            return _settingManager.GetSettingValueAsync<bool>(AppSettings.UserManagement.IsQuickThemeSelectEnabled);
        }

        public Task UpdateCookieConsentEnabledAsync(bool isEnabled)
        {
            return ChangeAsync(AppSettings.UserManagement.IsCookieConsentEnabled, isEnabled);
        }

        public Task UpdateQuickThemeSelectEnabledAsync(bool isEnabled)
        {
            return ChangeAsync(AppSettings.UserManagement.IsQuickThemeSelectEnabled, isEnabled);
        }

        private Task ChangeAsync(string name, bool value)
        {
            // Setting values are stored as text: bool.ToString gives "True" or "False", and
            // ToLower stores "true" or "false". A host session, which has no TenantId, changes the
            // application-level value.
            return _abpSession.TenantId.HasValue
                ? _settingManager.ChangeSettingForTenantAsync(_abpSession.TenantId.Value, name, value.ToString().ToLower())
                : _settingManager.ChangeSettingForApplicationAsync(name, value.ToString().ToLower());
        }
    }
}
