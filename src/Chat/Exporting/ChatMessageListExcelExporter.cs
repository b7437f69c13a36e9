/*
 * Writes one user's chat messages to an Excel file named after that user's tenant and user ids.
 * The file has a single sheet with four localized header columns and one row per message.
 */
using System.Collections.Generic;
using Abp.Dependency;
using Abp.UI;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.DataExporting.Excel.NPOI;

namespace Peltafen.Compliance.Chat.Exporting
{
    public class ChatMessageListExcelExporter : NpoiExcelExporterBase, IChatMessageListExcelExporter
    {
        public FileDto ExportToFile(Abp.UserIdentifier user, List<ChatMessageExportDto> messages)
        {
            // For tenant 3 and user 7 the file is Chat_3_7.xlsx. A null tenant id interpolates as
            // empty text, which gives Chat__7.xlsx.
            return CreateExcelPackage(
                $"Chat_{user.TenantId}_{user.UserId}.xlsx",
                excelPackage =>
                {
                    var sheet = excelPackage.CreateSheet("Chat");
                    AddHeader(sheet, L("Sender"), L("Receiver"), L("Message"), L("Time"));
                    // Data rows start at index 1, below the header row at 0, and the column order
                    // follows the header: sender id, receiver id, message, time.
                    AddObjects(sheet, 1, messages,
                        _ => _.UserId,
                        _ => _.TargetUserId,
                        _ => _.Message,
                        _ => _.Time);
                });
        }
    }
}
