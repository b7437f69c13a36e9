/*
 * Wraps the document definition data sent to create or update a definition.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class CreateOrUpdateDocumentInput
    {
        public DocumentDefinitionDto DocumentDefinition { get; set; }
    }
}
