using System.Text.Json;
using Abp.Timing;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.Queues
{
    /// <summary>
    /// The AppEvents outbox of a context: an added event is kept as an AppEvent row on the next save.
    /// </summary>
    public class AppEventOutbox
    {
        private readonly DbSet<AppEvent> _appEvents;

        public AppEventOutbox(DbSet<AppEvent> appEvents)
        {
            _appEvents = appEvents;
        }

        public void Add(IApplicationEvent applicationEvent)
        {
            _appEvents.Add(new AppEvent
            {
                EventType = applicationEvent.GetType().FullName,
                Data = JsonSerializer.Serialize(applicationEvent, applicationEvent.GetType()),
                CreationTime = Clock.Now
            });
        }
    }
}
