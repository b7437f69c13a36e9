/*
 * Asks to run one maintenance type for a target tenant, with optional clean-up choices.
 */
namespace Peltafen.Compliance.Maintenance
{
    public class MaintenanceProcessExecutionRequest
    {
        public int TargetTenantId { get; set; }

        public string MaintenanceType { get; set; }

        public DbCleanUpSelectionCommand DbCleanUpSelectionCommand { get; set; }
    }
}
