/*
 * Returns UI settings holding only the theme name given at construction, in a task that is already
 * complete, so awaiting it never waits.
 */
using System.Threading.Tasks;
using Peltafen.Compliance.Sessions.Dto;

namespace Peltafen.Compliance.UiCustomization
{
    public class ThemeUiCustomizer : IUiCustomizer
    {
        private readonly string _theme;

        public ThemeUiCustomizer(string theme)
        {
            _theme = theme;
        }

        public Task<UiCustomizationSettingsDto> GetUiSettings()
        {
            return Task.FromResult(new UiCustomizationSettingsDto { Theme = _theme });
        }
    }
}
