/*
 * An interface with no members, so implementing it requires nothing.
 */
namespace Peltafen.Compliance
{
    public interface IAppFolders
    {
    }
}
