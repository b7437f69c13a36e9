/*
 * Holds an instance id, a finalization reason id and whether treated bundles close too.
 */
namespace Peltafen.Compliance.Workflows
{
    public class ForceClosure
    {
        public string InstanceId { get; set; }

        public string FinalizationReasonId { get; set; }

        public bool CloseTreatedBundles { get; set; }
    }
}
