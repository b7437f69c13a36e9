/*
 * Contract for fetching UI customization settings asynchronously.
 */
using System.Threading.Tasks;
using Peltafen.Compliance.Sessions.Dto;

namespace Peltafen.Compliance.UiCustomization
{
    public interface IUiCustomizer
    {
        Task<UiCustomizationSettingsDto> GetUiSettings();
    }
}
