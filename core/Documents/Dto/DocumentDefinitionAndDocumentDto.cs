/*
 * Pairs a document definition with a document in one result.
 */
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class DocumentDefinitionAndDocumentDto
    {
        public DocumentDefinitionDto DocumentDefinition { get; set; }

        public DocumentDto Document { get; set; }
    }
}
