/*
 * Gives the cache manager a typed accessor for the SMS verification-code cache, so every caller
 * shares one named cache keyed by string.
 */
using Abp.Runtime.Caching;

namespace Peltafen.Compliance.Authorization.Users.Profile.Cache
{
    public static class SmsVerificationCodeCacheExtensions
    {
        public static ITypedCache<string, SmsVerificationCodeCacheItem> GetSmsVerificationCodeCache(this ICacheManager cacheManager)
        {
            return cacheManager.GetCache<string, SmsVerificationCodeCacheItem>(SmsVerificationCodeCacheItem.CacheName);
        }
    }
}
