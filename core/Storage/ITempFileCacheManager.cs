/*
 * A contract for holding file bytes under a token and reading them back, either directly or as a
 * task.
 */
using System.Threading.Tasks;

namespace Peltafen.Compliance.Storage
{
    public interface ITempFileCacheManager
    {
        void SetFile(string token, byte[] content);

        byte[] GetFile(string token);

        Task<byte[]> GetFileAsBytesOrNullAsync(string token);
    }
}
