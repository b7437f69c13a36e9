using Abp.Domain.Entities;
using Abp.Organizations;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// An organization unit of a step, where its workflows start (START_LEVEL) or whereto its jobs go
    /// (TARGET_LEVEL, at TargetLevel levels below it).
    /// </summary>
    public class StepOrganizationUnit : Entity<long>
    {
        public virtual string StepId { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual OrganizationUnit OrganizationUnit { get; set; }

        public virtual ouLevel Level { get; set; }

        public virtual int TargetLevel { get; set; }
    }
}
