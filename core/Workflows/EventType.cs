using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// The kind of event a workflow handles.
    /// </summary>
    public class EventType : Entity<string>
    {
        public virtual string Name { get; set; }
    }
}
