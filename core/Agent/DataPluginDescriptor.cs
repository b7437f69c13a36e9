using Abp.Localization;
using Abp.Localization.Sources;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// What the data plugins of the agent share: their texts.
    /// </summary>
    public class DataPluginDescriptor
    {
        public DataPluginDescriptor(ILocalizationManager localizationManager)
        {
            LocalizationSource = localizationManager.GetSource(ComplianceConsts.LocalizationSourceName);
        }

        public ILocalizationSource LocalizationSource { get; }
    }
}
