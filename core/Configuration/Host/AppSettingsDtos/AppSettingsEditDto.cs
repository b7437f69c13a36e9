/*
 * Bundles the module settings that IHostAppSettingsApplicationService reads and writes as one
 * object: the agent module flag, the data source options and the ZohoEditor settings.
 * DataModuleSettings mirrors the DataSourceConfiguration keys despite its different name.
 */
namespace Peltafen.Compliance.Configuration.Host.AppSettingsDtos
{
    public class AppSettingsEditDto
    {
        public AgentModuleSettingsEditDto AgentModuleSettings { get; set; }

        public DataModuleSettingsEditDto DataModuleSettings { get; set; }

        public ZohoEditorSettingsEditDto ZohoEditorSettings { get; set; }
    }

    public class AgentModuleSettingsEditDto
    {
        public bool IsEnabled { get; set; }
    }

    public class DataModuleSettingsEditDto
    {
        public string DataProvider { get; set; }

        public bool KeepInCache { get; set; }

        public string ObtainFrom { get; set; }
    }

    public class ZohoEditorSettingsEditDto
    {
        public bool IsEnabled { get; set; }

        public string ApiKey { get; set; }

        public string ServiceUrl { get; set; }
    }
}
