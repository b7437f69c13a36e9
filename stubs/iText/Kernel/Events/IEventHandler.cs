// Stand-in for iText 7's iText.Kernel.Events.IEventHandler: what a document calls for the events it is added for.
namespace iText.Kernel.Events
{
    public interface IEventHandler
    {
        void HandleEvent(Event @event);
    }
}
