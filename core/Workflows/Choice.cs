/*
 * Persisted workflow choice, tenant-scoped through IMustHaveTenant. It ties its origin step and
 * definition to a collection of ChoiceTarget rows, and it carries its author id, label, colours
 * and icon path.
 */
using System;
using System.Collections.Generic;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// A way out of a step (its Origin), towards the steps its targets name.
    /// </summary>
    public class Choice : Entity<string>, IMustHaveTenant
    {
        public Choice()
        {
            // The key is a new Guid string made at construction, so a new choice has its id before
            // it is ever saved.
            Id = Guid.NewGuid().ToString();
        }

        public virtual int TenantId { get; set; }

        public virtual string WorkflowDefinitionId { get; set; }

        public virtual WorkflowDefinition WorkflowDefinition { get; set; }

        public virtual string OriginId { get; set; }

        public virtual Step Origin { get; set; }

        public virtual long? AuthorId { get; set; }

        public virtual string ProcessInstanceInfo { get; set; }

        public virtual string TargetReferenceType { get; set; }

        public virtual string TargetReferenceId { get; set; }

        public virtual bool AllowMultipleTargetsUserAssignments { get; set; }

        public virtual string ChoiceLabel { get; set; }

        public virtual string ForegroundColor { get; set; }

        public virtual string BackgroundColor { get; set; }

        public virtual string IconPath { get; set; }

        /// <summary>
        /// Starts as an empty list, so targets can be added to a freshly built choice without a
        /// null check.
        /// </summary>
        public virtual ICollection<ChoiceTarget> Targets { get; set; } = new List<ChoiceTarget>();
    }
}
