namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A job of a User step, assigned to one user.
    /// </summary>
    public class JobUser : Job
    {
    }
}
