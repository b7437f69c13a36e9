namespace Peltafen.Compliance.Chat
{
    /// <summary>
    /// Marks the online clients of the chat hub, apart from those of the common hub.
    /// </summary>
    public class ChatChannel
    {
    }
}
