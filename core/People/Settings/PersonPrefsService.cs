/*
 * Reads and writes the people module's settings through ABP's setting manager, always under the
 * "App.People." key prefix. PeopleSettingProvider defines each key with its default and allows it
 * at application and tenant scope, so a tenant value overrides the application one.
 * PersonPrefsService adds the prefix on every read and write, so callers pass bare keys such as
 * "P2pProvider". ToStringArrayAsync chains onto GetSettings to turn comma lists into arrays, and
 * PeopleSettingsEditDto holds the same values in one object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Runtime.Session;

namespace Peltafen.Compliance.People.Settings
{
    /// <summary>
    /// The people module's preferences of the tenant (of the application on the host side), kept as the settings
    /// "App.People.{key}".
    /// </summary>
    public class PersonPrefsService : ITransientDependency
    {
        /// <summary>
        /// Shared by the provider and the service; changing it changes every stored key name, so
        /// values saved under the old names would no longer be found.
        /// </summary>
        public const string Prefix = "App.People.";

        private readonly ISettingManager _settingManager;

        public PersonPrefsService(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        /// <summary>
        /// Property-injected; until a session is set it is NullAbpSession, whose TenantId is null,
        /// so UpdateSettings then writes at application scope.
        /// </summary>
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        /// <summary>
        /// The setting manager resolves the value for the current tenant, falling back to the
        /// application value and the default. A null or empty result returns def, so an empty
        /// setting cannot be told apart from a missing one; e.g. GetSettings("Foo", "x") gives "x"
        /// whenever the stored value is empty.
        /// </summary>
        public async Task<string> GetSettings(string key, string def = null)
        {
            var value = await _settingManager.GetSettingValueAsync(Prefix + key);
            return string.IsNullOrEmpty(value) ? def : value;
        }

        /// <summary>
        /// Writes for the session's tenant when there is one, otherwise for the whole application;
        /// the key gets the same prefix as on reading.
        /// </summary>
        public Task UpdateSettings(string key, string value)
        {
            return AbpSession.TenantId.HasValue
                ? _settingManager.ChangeSettingForTenantAsync(AbpSession.TenantId.Value, Prefix + key, value)
                : _settingManager.ChangeSettingForApplicationAsync(Prefix + key, value);
        }
    }

    public static class PersonPrefsExtensions
    {
        /// <summary>
        /// A preference that lists values separated by commas, as its values.
        /// </summary>
        public static async Task<string[]> ToStringArrayAsync(this Task<string> value)
        {
            var text = await value;
            return string.IsNullOrEmpty(text) ? new string[0] : text.Split(',').Select(v => v.Trim()).ToArray();
        }
    }

    public class PeopleSettingProvider : SettingProvider
    {
        /// <summary>
        /// Bare keys with their defaults; all values are stored as strings, so numeric and boolean
        /// settings come back from GetSettings as text.
        /// </summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "ShareHistoryOnCompaniesInTradeHistory", "true" },
            { "SuppliersModuleFeatures", "" },
            { "EmailPreSendEBankNotification", "" },
            { "EmailSendEBankNotification", "" },
            { "EmailPreSendToSupplierEBankNotification", "" },
            { "EmailSendToSupplierEBankNotification", "" },
            { "Customer.NextCode.From.Sequential", "1" },
            { "Customer.NextCode.From.Sequential.NumberOfDigits", "8" },
            { "CustomerPsp.NextCode.From.Sequential", "1" },
            { "CustomerPsp.NextCode.From.Sequential.NumberOfDigits", "8" },
            { "Supplier.NextCode.From.Sequential", "1" },
            { "Supplier.NextCode.From.Sequential.NumberOfDigits", "8" },
            { "SupplierPsp.NextCode.From.Sequential", "1" },
            { "SupplierPsp.NextCode.From.Sequential.NumberOfDigits", "8" },
            { "CreateCustomerFromLdap", "false" },
            { "P2pProvider", "" },
            { "S13PeltafenApiEndpoint", "" }
        };

        /// <summary>
        /// Yields one definition per entry under its prefixed name, allowed at application and
        /// tenant scope but not at user scope.
        /// </summary>
        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            return Defaults.Select(d => new SettingDefinition(PersonPrefsService.Prefix + d.Key, d.Value, scopes: SettingScopes.Application | SettingScopes.Tenant));
        }
    }

    /// <summary>
    /// Its property names differ from the setting keys: it adds a Set prefix in places and uses
    /// underscores where keys have dots. The digit counts are int here, while the settings store
    /// them as strings.
    /// </summary>
    public class PeopleSettingsEditDto
    {
        public string SetShareHistoryOnCompaniesInTradeHistory { get; set; }

        public string SetSuppliersModuleFeatures { get; set; }

        public string EmailPreSendEBankNotification { get; set; }

        public string EmailSendEBankNotification { get; set; }

        public string EmailPreSendToSupplierEBankNotification { get; set; }

        public string EmailSendToSupplierEBankNotification { get; set; }

        public string Customer_NextCode_From_Sequential { get; set; }

        public int Customer_NextCode_From_SequentialNumberOfDigits { get; set; }

        public string CustomerPsp_NextCode_From_Sequential { get; set; }

        public int CustomerPsp_NextCode_From_SequentialNumberOfDigits { get; set; }

        public string Supplier_NextCode_From_Sequential { get; set; }

        public int Supplier_NextCode_From_SequentialNumberOfDigits { get; set; }

        public string SupplierPsp_NextCode_From_Sequential { get; set; }

        public int SupplierPsp_NextCode_From_SequentialNumberOfDigits { get; set; }

        public string CreateCustomerFromLdap { get; set; }

        public string P2pProvider { get; set; }

        public string S13PeltafenApiEndpoint { get; set; }
    }
}
