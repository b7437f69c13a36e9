/*
 * An interface with no members, so implementing it requires nothing.
 */
namespace Peltafen.Compliance.Url
{
    public interface IWebUrlService
    {
    }
}
