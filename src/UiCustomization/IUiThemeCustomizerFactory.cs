/*
 * Singleton-registered factory giving the UI customizer for the current theme asynchronously, or
 * for a named theme synchronously.
 */
using System.Threading.Tasks;
using Abp.Dependency;

namespace Peltafen.Compliance.UiCustomization
{
    public interface IUiThemeCustomizerFactory : ISingletonDependency
    {
        Task<IUiCustomizer> GetCurrentUiCustomizer();

        IUiCustomizer GetUiCustomizer(string theme);
    }
}
