/*
 * Stores one chat message as a row holding the sender and receiver user and tenant ids, the text,
 * a creation time and the receiver's read state.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Timing;

namespace Peltafen.Compliance.Chat
{
    public class ChatMessage : Entity<long>, IHasCreationTime, IMayHaveTenant
    {
        public ChatMessage()
        {
            // Stamps the creation time at construction, so a value set afterwards in an object
            // initializer overrides it.
            CreationTime = Clock.Now;
        }

        public long UserId { get; set; }

        public int? TenantId { get; set; }

        public long TargetUserId { get; set; }

        public int? TargetTenantId { get; set; }

        public string Message { get; set; }

        public DateTime CreationTime { get; set; }

        public ChatMessageReadState ReceiverReadState { get; set; }
    }
}
