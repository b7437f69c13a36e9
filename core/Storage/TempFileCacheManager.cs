/*
 * Keeps temporary file bytes in one named ABP cache keyed by token. The async read wraps the
 * synchronous one, so both return the same result.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Runtime.Caching;

namespace Peltafen.Compliance.Storage
{
    public class TempFileCacheManager : ITempFileCacheManager, ITransientDependency
    {
        /// <summary>
        /// Every file shares this single cache name.
        /// </summary>
        public const string TempFileCacheName = "TempFileCacheName";

        private readonly ICacheManager _cacheManager;

        public TempFileCacheManager(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public void SetFile(string token, byte[] content)
        {
            // No expiry is given, so the cache's default expiration decides how long the bytes
            // stay. Setting the same token again replaces the earlier bytes.
            _cacheManager.GetCache(TempFileCacheName).Set(token, content);
        }

        public byte[] GetFile(string token)
        {
            // A null token returns null without touching the cache. A missing entry, or one that
            // is not a byte array, also yields null through the as cast.
            return token == null ? null : _cacheManager.GetCache(TempFileCacheName).GetOrDefault(token) as byte[];
        }

        public Task<byte[]> GetFileAsBytesOrNullAsync(string token)
        {
            // Completes at once, because no I/O is awaited.
            return Task.FromResult(GetFile(token));
        }
    }
}
