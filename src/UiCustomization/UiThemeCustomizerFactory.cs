/*
 * Picks the UI customizer for the theme in the current UiManagement.Theme setting. Every theme
 * name, whatever it is, gets a ThemeUiCustomizer built for it.
 */
using System.Threading.Tasks;
using Abp.Configuration;
using Peltafen.Compliance.Configuration;

namespace Peltafen.Compliance.UiCustomization
{
    public class UiThemeCustomizerFactory : IUiThemeCustomizerFactory
    {
        private readonly ISettingManager _settingManager;

        public UiThemeCustomizerFactory(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task<IUiCustomizer> GetCurrentUiCustomizer()
        {
            return GetUiCustomizer(await _settingManager.GetSettingValueAsync(AppSettings.UiManagement.Theme));
        }

        public IUiCustomizer GetUiCustomizer(string theme)
        {
            return new ThemeUiCustomizer(theme);
        }
    }
}
