/*
 * Input for creating or updating a document type: the type data, an optional global flag and a
 * list of user Ids.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Documents.Dto
{
    public class CreateOrUpdateDocumentTypeInput
    {
        public DocumentTypeDto DocumentTypeDefinition { get; set; }

        public bool? IsGlobal { get; set; }

        public List<long> Users { get; set; }
    }
}
