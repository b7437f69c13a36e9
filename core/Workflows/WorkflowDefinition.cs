using System;
using System.Collections.Generic;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A workflow design of a tenant; its id is kept when a tenant is made from a template, so the key
    /// is the tenant with the id.
    /// </summary>
    public class WorkflowDefinition : Entity<string>, IMustHaveTenant
    {
        public WorkflowDefinition()
        {
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Code { get; set; }

        public virtual string Description { get; set; }

        public virtual WorkflowDefinitionStatus Status { get; set; }

        public virtual string InitialStepId { get; set; }

        public virtual int? FileTypeId { get; set; }

        public virtual FileType FileType { get; set; }

        public virtual string EventTypeId { get; set; }

        public virtual EventType EventType { get; set; }

        public virtual ICollection<Step> Steps { get; set; } = new List<Step>();

        public virtual ICollection<Choice> Choices { get; set; } = new List<Choice>();

        public virtual ICollection<WorkflowDefinitionOU> WorkflowDefinitionOUs { get; set; } = new List<WorkflowDefinitionOU>();

        public virtual ICollection<ChoiceTarget> ChoiceTargets { get; set; } = new List<ChoiceTarget>();
    }
}
