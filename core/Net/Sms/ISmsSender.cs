/*
 * Sends one text message to a phone number; implementations choose the transport.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.Net.Sms
{
    public interface ISmsSender
    {
        Task SendAsync(string number, string message);
    }
}
