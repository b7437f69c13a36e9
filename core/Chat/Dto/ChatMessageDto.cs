/*
 * Carries a chat message to clients. AutoMapFrom copies ChatMessage's same-named properties,
 * including the long Id through EntityDto<long>.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Chat.Dto
{
    [AutoMapFrom(typeof(ChatMessage))]
    public class ChatMessageDto : EntityDto<long>
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }

        public long TargetUserId { get; set; }

        public int? TargetTenantId { get; set; }

        public string Message { get; set; }

        public DateTime CreationTime { get; set; }

        public ChatMessageReadState ReceiverReadState { get; set; }
    }
}
