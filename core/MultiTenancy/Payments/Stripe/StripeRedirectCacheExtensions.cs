using System.Threading.Tasks;
using Abp.Runtime.Caching;

namespace Peltafen.Compliance.MultiTenancy.Payments.Stripe
{
    /// <summary>
    /// The redirect uid of a tenancy: the id of the payment of its latest Stripe checkout, by which the payment result is
    /// found when the buyer comes back without the session id.
    /// </summary>
    public static class StripeRedirectCacheExtensions
    {
        public const string CacheName = "StripeRedirectUids";

        public static async Task<string> GetRedirectUid(this ICacheManager cacheManager, string tenancyName)
        {
            return await cacheManager.GetCache<string, string>(CacheName).GetOrDefaultAsync(tenancyName);
        }

        public static Task SetRedirectUidAsync(this ICacheManager cacheManager, string tenancyName, string redirectUid)
        {
            return cacheManager.GetCache<string, string>(CacheName).SetAsync(tenancyName, redirectUid);
        }
    }
}
