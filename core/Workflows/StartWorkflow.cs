using System;
using Peltafen.Compliance.Processes;

namespace Peltafen.Compliance.Workflows
{
    /// <summary>
    /// What starting a workflow takes: the definition, the unit it starts in and the case file's data.
    /// </summary>
    public class StartWorkflow
    {
        public string WorkflowDefinitionId { get; set; }

        public long InitialOrganizationUnit { get; set; }

        public string FileCode { get; set; }

        public PriorityType Priority { get; set; }

        public string Notes { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string ExpirationObservation { get; set; }

        public int? ExpirationType { get; set; }

        public bool GenerateFileNumber { get; set; }

        public bool GenerateAttachmentNumber { get; set; }

        public FileAttachment Attachment { get; set; }

        public bool ForDistribution { get; set; }
    }
}
