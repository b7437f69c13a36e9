namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Arguments of an agent job.
    /// </summary>
    public interface IJobArgs
    {
    }
}
