using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A status of the content a step works on.
    /// </summary>
    public class ContentStatus : Entity<long>
    {
        public virtual string Name { get; set; }
    }
}
