/*
 * Receiver read state of a message; values start at 1, so an unset 0 matches neither.
 */
namespace Peltafen.Compliance.Chat
{
    public enum ChatMessageReadState
    {
        Unread = 1,
        Read = 2
    }
}
