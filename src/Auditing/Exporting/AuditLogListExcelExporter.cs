/*
 * Writes audit logs or entity changes to an Excel workbook through the NPOI base class and returns
 * the workbook as a FileDto. Each overload creates one localized sheet and writes a header row. It
 * then fills one row per DTO using value selectors listed in header order, and freezes the header
 * row.
 */
using System;
using System.Collections.Generic;
using Abp.Dependency;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Runtime.Session;
using Abp.Timing.Timezone;
using Peltafen.Compliance.Auditing.Dto;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;



namespace Peltafen.Compliance.Auditing.Exporting
{
    public partial class AuditLogListExcelExporter : NpoiExcelExporterBase, IAuditLogListExcelExporter
    {

        public FileDto ExportToFile(List<AuditLogListDto> auditLogListDtos)
        {
            // Both overloads use the same file name and sheet name, so the two kinds of download
            // differ only in content.
            return CreateExcelPackage("Analytics.xlsx", excelPackage =>
            {
                var sheet = excelPackage.CreateSheet(L("AuditLogs"));

                AddHeader(
                    sheet,
                    L("Time"),
                    L("UserName"),
                    L("Service"),
                    L("Action"),
                    L("Duration_ms"),
                    L("IP"),
                    L("Client"),
                    L("Browser"),
                    L("Exception")
                    );
                // Widths are in 1/256 of a character, so 50 * 256 makes zero-based column 4 fifty
                // characters wide.
                sheet.SetColumnWidth(4, 50 * 256);

                // Zero-based column 8 is the Exception column, set to thirty characters.
                sheet.SetColumnWidth(8, 30 * 256);

                AddObjects(
                    sheet,  auditLogListDtos,
                    _ => _timeZoneConverter.Convert(_.ExecutionTime, _abpSession.TenantId, _abpSession.GetUserId()),
                    _ => _.UserName,
                    _ => _.ServiceName,
                    _ => _.MethodName,
                    _ => _.ExecutionDuration,
                    _ => _.ClientIpAddress,
                    _ => _.ClientName,
                    _ => _.BrowserInfo,
                    _ => _.Exception
                    );

                // Freezes the first row so the headers stay visible while scrolling.
                sheet.CreateFreezePane(0, 1);
            });
        }

        public FileDto ExportToFile(List<EntityChangeListDto> entityChangeListDtos)
        {
            return CreateExcelPackage("Analytics.xlsx", excelPackage =>
            {
                var sheet = excelPackage.CreateSheet(L("AuditLogs"));

                // These labels must stay in the same order as the selectors in AddObjects below,
                // or values land under the wrong headers.
                AddHeader(
                    sheet,
                    
                        L("ChangeType"),
                        L("ChangeTime"),
                        L("EntityChangeId"),
                        L("EntityId"),
                        L("EntityTypeFullName"),
                        L("Id"),
                        L("UserName"),
                        L("UserId"),
                        L("ImpersonatorUserName"),
                        L("ImpersonatorUserId"),
                        L("ImpersonatorTenantId"),
                        L("TenantId")
                );

                AddObjects(
                    sheet, entityChangeListDtos,
                    _ => _.ChangeType,
                    _ => _.ChangeTime,
                    _ => _.EntityChangeId,
                    _ => _.EntityId,
                    _ => _.EntityTypeFullName,
                    _ => _.Id,
                    _ => _.UserName,
                    _ => _.UserId,
                    _ => _.ImpersonatorUserName,
                    _ => _.ImpersonatorUserId,
                    _ => _.ImpersonatorTenantId,
                    _ => _.TenantId
                );

                sheet.CreateFreezePane(0, 1);
            });
        }
    }
}
