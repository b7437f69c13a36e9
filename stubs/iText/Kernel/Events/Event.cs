// Stand-in for iText 7's iText.Kernel.Events.Event: an event of a given type.
namespace iText.Kernel.Events
{
    public class Event
    {
        protected Event(string type)
        {
            Type = type;
        }

        public string Type { get; }
    }
}
