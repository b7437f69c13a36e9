namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A bundle whose jobs are restricted to its recipients.
    /// </summary>
    public class JobBundleRestriction : JobBundle
    {
    }
}
