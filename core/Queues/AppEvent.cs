using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Queues
{
    /// <summary>
    /// An application event as the outbox keeps it: its type and its data as JSON.
    /// </summary>
    public class AppEvent : Entity<long>
    {
        public virtual string EventType { get; set; }

        public virtual string Data { get; set; }

        public virtual DateTime CreationTime { get; set; }
    }
}
