using System;
using System.Collections.Generic;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// An organization unit taking part in a definition, where workflows start or whereto they are sent.
    /// </summary>
    public class WorkflowDefinitionOU : Entity<string>, IMustHaveTenant
    {
        public WorkflowDefinitionOU()
        {
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual ouLevel Level { get; set; }

        public virtual long OrganizationUnitId { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual WorkflowDefinition WorkflowDefinition { get; set; }

        public virtual ICollection<Step> Steps { get; set; } = new List<Step>();

        public virtual ICollection<ChoiceTarget> ChoiceTargets { get; set; } = new List<ChoiceTarget>();
    }
}
