namespace Peltafen.Compliance.Queues
{
    /// <summary>
    /// An event of the application, kept in the AppEvents outbox for whoever consumes it.
    /// </summary>
    public interface IApplicationEvent
    {
    }
}
