/*
 * Three priority levels with default enum values: Normal is 0, High is 1 and Urgent is 2.
 */
namespace Peltafen.Compliance.Processes
{
    public enum PriorityType
    {
        Normal,
        High,
        Urgent
    }
}
