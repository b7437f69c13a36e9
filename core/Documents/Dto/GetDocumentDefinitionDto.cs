/*
 * Input that carries only the Id of a document definition.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class GetDocumentDefinitionDto : EntityDto<long>
    {
    }
}
