/*
 * Empty input for listing time zones, with no filter in it.
 */
namespace Peltafen.Compliance.Timing.Dto
{
    public class GetTimezonesInput
    {
    }
}
