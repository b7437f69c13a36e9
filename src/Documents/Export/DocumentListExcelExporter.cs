/*
 * Builds Excel files from document lists and document definition lists through the NPOI exporter
 * base. Each export creates one sheet, writes a localized header row, then writes one row per item
 * starting at row 2 with one selector per header, and finally autosizes the columns. The header
 * labels and the selectors must stay in the same order and number, or values land under the wrong
 * heading.
 */
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Dto;
using System.Collections.Generic;
using Abp.Runtime.Session;
using Abp.Timing.Timezone;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Documents.Export
{
    public partial class DocumentListExcelExporter : NpoiExcelExporterBase, IDocumentListExcelExporter
    {
        /// <summary>
        /// Writes eight columns per document: description, type code, file, file name, extension,
        /// MIME type, deleted flag and deleter's user name.
        /// </summary>
        public FileDto ExportToFile(List<DocumentDto> documentListDto)
        {
            return CreateExcelPackage(
                "DocumentList.xlsx",
                excelPackage =>
                {
                    var sheet = excelPackage.CreateSheet(L("Document"));

                    AddHeader(
                        sheet,
                        L("Description"),
                        L("DocumentType"),
                        L("File"),
                        L("FileName"),
                        L("Extension"),
                        L("MimeType"),
                        L("IsDeleted"),
                        L("DeleterUser")
				);

                    AddObjects(
                        sheet, 2, documentListDto,
                        _ => _.Description,
                        _ => _.DocumentTypeCode,
                        _ => _.File,
                        _ => _.FileName,
                        _ => _.Extension,
                        _ => _.MimeType,
                        _ => _.IsDeleted,
                        _ => _.DeleterUserName
					);
					// Autosizing runs after all rows are written, so widths fit the data as well
					// as the headers.
					for (var i = 1; i <= 9; i++)
                    {
                        sheet.AutoSizeColumn(i);
                    }
                }
            );
        }
        /// <summary>
        /// Writes twelve columns per definition, from code to document type suggestion; the file
        /// name differs from the document list export, but the sheet name is the same.
        /// </summary>
        public FileDto ExportDefinitionsToFile(List<DocumentDefinitionDto> documentListDto)
        {
            return CreateExcelPackage(
                "DocumentDefinitionList.xlsx",
                excelPackage =>
                {
                    // The sheet uses the same localized "Document" caption as the document list
                    // export.
                    var sheet = excelPackage.CreateSheet(L("Document"));

                    AddHeader(
                        sheet,
                        L("Code"),
                        L("Description"),
                        L("FolderPath"),
                        L("FilePathTo"),
                        L("FilePathFrom"),
                        L("IsActive"),
                        L("IsMonitored"),
                        L("IsReverse"),
                        L("IsDuplicated"),
                        L("RuleSetType"),
                        L("ReferenceFolder"),
                        L("DocumentTypeSuggestion")
                    );

                    // RuleSetType and ReferenceFolder are written as text.
                    AddObjects(
                        sheet, 2, documentListDto,
                        _ => _.Code,
                        _ => _.Description,
                        _ => _.FolderPath,
                        _ => _.FilePathTo,
                        _ => _.FilePathFrom,
                        _ => _.IsActive,
                        _ => _.IsMonitored,
                        _ => _.IsReverse,
                        _ => _.IsDuplicated,
                        _ => _.RuleSetType.ToString(),
                        _ => _.ReferenceFolder?.ToString(),
                        _ => _.DocumentTypeSuggestion
                    );
                    // Autosizing again comes last, after the rows exist.
                    for (var i = 1; i <= 12; i++)
                    {
                        sheet.AutoSizeColumn(i);
                    }
                }
            );
        }
    }
}
