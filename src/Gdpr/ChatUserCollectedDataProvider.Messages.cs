/*
 * Collects every chat message a user sent or received and groups the messages by the other party,
 * ready for export. The tenant filter is switched off for the query so that conversations across
 * tenants, or with the host, are still found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;
using Peltafen.Compliance.Chat.Exporting;

namespace Peltafen.Compliance.Gdpr
{
    public partial class ChatUserCollectedDataProvider : ITransientDependency
    {
        private readonly IRepository<ChatMessage, long> _chatMessageRepository;
        private readonly IChatMessageListExcelExporter _chatMessageListExcelExporter;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public ChatUserCollectedDataProvider(
            IRepository<ChatMessage, long> chatMessageRepository,
            IChatMessageListExcelExporter chatMessageListExcelExporter,
            IUnitOfWorkManager unitOfWorkManager)
        {
            _chatMessageRepository = chatMessageRepository;
            _chatMessageListExcelExporter = chatMessageListExcelExporter;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// The messages the user sent or received, by the other user of each conversation.
        /// </summary>
        private async Task<Dictionary<UserIdentifier, List<ChatMessageExportDto>>> GetUserChatMessages(long userId, int? tenantId)
        {
            // With the MayHaveTenant filter on, only rows of the current tenant would be read, and
            // messages to or from other tenants would be lost. This needs a current unit of work,
            // because Current is dereferenced directly.
            using (_unitOfWorkManager.Current.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                var messages = await _chatMessageRepository.GetAllListAsync(m =>
                    (m.UserId == userId && m.TenantId == tenantId) || (m.TargetUserId == userId && m.TargetTenantId == tenantId));

                // The key is always the other side. For example, when user 5 of tenant 2 sends to
                // user 9 of tenant 3, the message is keyed (3, 9). A reply from (3, 9) to (2, 5)
                // also lands under (3, 9), so both directions of a conversation share one list.
                return messages
                    .GroupBy(m => m.UserId == userId && m.TenantId == tenantId
                        ? new UserIdentifier(m.TargetTenantId, m.TargetUserId)
                        : new UserIdentifier(m.TenantId, m.UserId))
                    .ToDictionary(g => g.Key, g => g.Select(m => new ChatMessageExportDto
                    {
                        UserId = m.UserId,
                        TargetUserId = m.TargetUserId,
                        Message = m.Message,
                        Time = m.CreationTime
                    }).ToList());
            }
        }
    }
}
