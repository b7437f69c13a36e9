/*
 * Contract for clearing cached external login options.
 */
namespace Peltafen.Compliance.Authentication
{
    public interface IExternalLoginOptionsCacheManager
    {
        void ClearCache();
    }
}
