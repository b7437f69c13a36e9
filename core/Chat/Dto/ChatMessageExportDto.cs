/*
 * One exported message row with sender and receiver ids, text and Time, and no tenant ids or read
 * state.
 */
using System;

namespace Peltafen.Compliance.Chat.Dto
{
    public class ChatMessageExportDto
    {
        public long UserId { get; set; }

        public long TargetUserId { get; set; }

        public string Message { get; set; }

        public DateTime Time { get; set; }
    }
}
