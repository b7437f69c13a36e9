/*
 * Abstract base class that declares no members, state or behavior.
 */
namespace Peltafen.Compliance.Agent
{
    public abstract class ScheduleBase
    {
    }
}
