/*
 * Status of a maintenance run. InProgress is its only value and equals 0.
 */
namespace Peltafen.Compliance.Maintenance
{
    public enum MaintenanceStatus
    {
        InProgress
    }
}
