using Abp.RealTime;

namespace Peltafen.Compliance.Chat
{
    /// <summary>
    /// The clients connected to the chat hub, kept in a store of their own.
    /// </summary>
    public class ChatOnlineClientManager : OnlineClientManager, IOnlineClientManager<ChatChannel>
    {
        public ChatOnlineClientManager() : base(new InMemoryOnlineClientStore())
        {
        }
    }
}
