/*
 * Contract for sending a message from one user to another, returning the stored ChatMessage.
 */
using System.Threading.Tasks;
using Abp;

namespace Peltafen.Compliance.Chat
{
    public interface IChatMessageManager
    {
        Task<ChatMessage> SendMessageAsync(UserIdentifier sender, UserIdentifier receiver, string message);
    }
}
