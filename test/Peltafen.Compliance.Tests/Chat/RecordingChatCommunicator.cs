/*
 * Stands in for the chat push channel in tests. Each send is appended to a public list and returns
 * an already completed task, so a test can check afterwards who was notified and with what.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp;
using Peltafen.Compliance.Chat;
using Peltafen.Compliance.Chat.Dto;

namespace Peltafen.Compliance.Tests.Chat
{
    public class RecordingChatCommunicator : IChatCommunicator
    {
        /// <summary>
        /// Holds one entry per SendMessageToUser call, in call order. Duplicates are kept, and this
        /// class never clears the list.
        /// </summary>
        public List<(UserIdentifier User, ChatMessageDto Message)> Messages { get; } = new();

        public List<(UserIdentifier User, UserIdentifier Friend)> ReadStateChanges { get; } = new();

        public Task SendMessageToUser(UserIdentifier user, ChatMessageDto message)
        {
            Messages.Add((user, message));
            return Task.CompletedTask;
        }

        public Task SendReadStateChangeToUser(UserIdentifier user, UserIdentifier friend, DateTime readTime)
        {
            // Only the pair of users is recorded; the read time is dropped.
            ReadStateChanges.Add((user, friend));
            return Task.CompletedTask;
        }
    }
}
