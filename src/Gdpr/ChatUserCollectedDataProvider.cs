/*
 * Exports the user's chat history as one spreadsheet file per conversation, to be included in the
 * collected-data package.
 */
#region using statements

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Application.Features;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Extensions;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Chat.Exporting;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy;
using Microsoft.EntityFrameworkCore;

#endregion

namespace Peltafen.Compliance.Gdpr
{
    public partial class ChatUserCollectedDataProvider : IUserCollectedDataProvider
    {
        public async Task<List<FileDto>> GetFiles(UserIdentifier user)
        {
            var conversations = await GetUserChatMessages(user.UserId, user.TenantId);

            var files = new List<FileDto>();
            foreach (var conversation in conversations)
            {
                // Messages are sorted oldest first by Time before export. A user with no
                // conversations gets an empty list rather than an error.
                var messages = conversation.Value.OrderBy(m => m.Time).ToList();
                files.Add(_chatMessageListExcelExporter.ExportToFile(conversation.Key, messages));
            }

            return files;
        }
    }
}
