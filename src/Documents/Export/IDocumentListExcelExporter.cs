/*
 * Contract producing a FileDto from either document rows or document definition rows.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Documents.Export
{
    public interface IDocumentListExcelExporter
    {
        FileDto ExportToFile(List<DocumentDto> documentListDto);
        FileDto ExportDefinitionsToFile(List<DocumentDefinitionDto> documentListDto);
    }
}
