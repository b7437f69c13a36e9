/*
 * Carries the editable data settings between client and service as plain strings.
 */
namespace Peltafen.Compliance.Data.Settings
{
    public class DataSettingsEditDto
    {
        public string DataProvider { get; set; }

        public string KeepInCache { get; set; }

        public string ObtainFrom { get; set; }
    }
}
