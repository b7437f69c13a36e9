/*
 * Carries the id of the time zone to mark as selected in the list.
 */
namespace Peltafen.Compliance.Timing.Dto
{
    public class GetTimezoneComboboxItemsInput
    {
        public string SelectedTimeZoneId { get; set; }
    }
}
