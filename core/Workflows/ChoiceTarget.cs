using System;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A step a choice leads to: ReferenceId is the step's code and StepId its id, in the definition's
    /// unit WorkflowDefinitionOUId, or back to the unit of an earlier job (JobOrganizationUnitId).
    /// </summary>
    public class ChoiceTarget : Entity<string>, IMustHaveTenant
    {
        public ChoiceTarget()
        {
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual string ChoiceId { get; set; }

        public virtual string OriginId { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual long? WorkflowDefinitionOUId { get; set; }

        public virtual string ReferenceType { get; set; }

        public virtual string ReferenceId { get; set; }

        public virtual string StepId { get; set; }

        public virtual long? JobOrganizationUnitId { get; set; }
    }
}
