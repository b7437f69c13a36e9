/*
 * Holds the name of the user interface theme as one string.
 */
namespace Peltafen.Compliance.Sessions.Dto
{
    public class UiCustomizationSettingsDto
    {
        public string Theme { get; set; }
    }
}
