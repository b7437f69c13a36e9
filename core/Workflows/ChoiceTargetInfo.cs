/*
 * Read model of a choice target, filled from the ChoiceTarget entity by AutoMapper through the
 * attribute, which matches properties by name.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Workflows
{
    [AutoMapFrom(typeof(ChoiceTarget))]
    public class ChoiceTargetInfo
    {
        public string Id { get; set; }

        public string ChoiceId { get; set; }

        public string ReferenceType { get; set; }

        public string ReferenceId { get; set; }

        public long? WorkflowDefinitionOUId { get; set; }

        public string StepId { get; set; }

        public long? JobOrganizationUnitId { get; set; }
    }
}
