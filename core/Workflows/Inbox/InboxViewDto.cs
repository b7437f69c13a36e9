/*
 * Flattens a job together with names, codes and descriptions from its workflow instance, step and
 * organization units into one row of plain values, with no entity references.
 */
using System;
using Abp.AutoMapper;
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows.Inbox
{
    /// <summary>
    /// A job as an inbox lists it.
    /// </summary>
    [AutoMapFrom(typeof(InboxViewDto))]
    public class InboxViewDto
    {
        public long JobId { get; set; }

        public long? OrganizationUnitId { get; set; }

        public string OrganizationUnitName { get; set; }

        public string TenantWorkflowInstanceId { get; set; }

        public PriorityType Priority { get; set; }

        public DateTime CreationTime { get; set; }

        public string WorkflowInstanceReference { get; set; }

        public string WorkflowInstanceCode { get; set; }

        public string WorkflowInstanceDescription { get; set; }

        public string TraversedPath { get; set; }

        public string StepCode { get; set; }

        public string StepDescription { get; set; }

        /// <summary>
        /// JobStatus is a flags enum, so the value can be a combination such as Taken | Postponed,
        /// which is 20.
        /// </summary>
        public JobStatus Status { get; set; }

        public DateTime? ReceivedDate { get; set; }

        public DateTime? FinalizedDate { get; set; }

        public DateTime? PostponedUntil { get; set; }

        /// <summary>
        /// A user id, and null when the row names no assignee.
        /// </summary>
        public long? AssignedTo { get; set; }

        /// <summary>
        /// The From fields hold the unit id, unit name and step description the job came from, as
        /// plain copied values.
        /// </summary>
        public long? FromOrganizationUnitId { get; set; }

        public string FromOrganizationUnitName { get; set; }

        public string FromStepDescription { get; set; }

        public string Description { get; set; }
    }
}
