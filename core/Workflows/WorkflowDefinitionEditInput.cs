/*
 * Editable header of a definition, for create or update; status, initial step and steps are not
 * part of it.
 */
namespace Peltafen.Compliance.Workflows
{
    public class WorkflowDefinitionEditInput
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public int? FileTypeId { get; set; }

        public string EventTypeId { get; set; }
    }
}
