/*
 * Read model of a choice, with its origin step as a StepInfo and its targets as ChoiceTargetInfo;
 * the list starts empty.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Workflows
{
    public class ChoiceInfo
    {
        public string Id { get; set; }

        public string WorkflowDefinitionId { get; set; }

        public long? AuthorId { get; set; }

        /// <summary>
        /// Spelled AllowMultipleTargetUserAssignments, while the entity has
        /// AllowMultipleTargetsUserAssignments, so any copying by property name must pair these two
        /// by hand.
        /// </summary>
        public bool AllowMultipleTargetUserAssignments { get; set; }

        public string ChoiceLabel { get; set; }

        public string OriginId { get; set; }

        public StepInfo Origin { get; set; }

        public string TargetReferenceType { get; set; }

        public string TargetReferenceId { get; set; }

        public string ForegroundColor { get; set; }

        public string BackgroundColor { get; set; }

        public string IconPath { get; set; }

        public List<ChoiceTargetInfo> Targets { get; set; } = new List<ChoiceTargetInfo>();
    }
}
