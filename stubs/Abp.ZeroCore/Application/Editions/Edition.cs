// Stand-in for Abp.ZeroCore's edition entity.
using Abp.Domain.Entities.Auditing;

namespace Abp.Application.Editions
{
    public class Edition : FullAuditedEntity<int>
    {
        public Edition()
        {
        }

        public Edition(string displayName) : this()
        {
            Name = displayName;
            DisplayName = displayName;
        }

        public virtual string Name { get; set; }

        public virtual string DisplayName { get; set; }

        /// <summary>
        /// An edition knows no price, so it is not free; editions that carry prices say otherwise.
        /// </summary>
        public virtual bool IsFree => false;
    }
}
