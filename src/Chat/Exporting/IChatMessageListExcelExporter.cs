/*
 * Builds one FileDto from a user identifier and a list of chat message rows.
 */
using System.Collections.Generic;
using Abp;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.Chat.Exporting
{
    public interface IChatMessageListExcelExporter
    {
        FileDto ExportToFile(UserIdentifier user, List<ChatMessageExportDto> messages);
    }
}
