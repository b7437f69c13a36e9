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
            // Always returns null; no file is produced.
            return default;
        }
    }
}
