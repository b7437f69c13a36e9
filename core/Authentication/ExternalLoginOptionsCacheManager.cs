using Abp.Dependency;
using Abp.Runtime.Caching;

namespace Peltafen.Compliance.Authentication
{
    /// <summary>
    /// The cache of the external login options built from the external login provider settings.
    /// </summary>
    public class ExternalLoginOptionsCacheManager : IExternalLoginOptionsCacheManager, ITransientDependency
    {
        public const string CacheName = "AppExternalLoginOptionsCache";

        private readonly ICacheManager _cacheManager;

        public ExternalLoginOptionsCacheManager(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public void ClearCache()
        {
            _cacheManager.GetCache(CacheName).Clear();
        }
    }
}
