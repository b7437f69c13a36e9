/*
 * Lists and clears the application's caches through the injected cache manager. Only callers
 * holding the host maintenance permission on the class can use it. Listing returns cache names
 * only, and clearing works either on one cache picked by name or on every cache in turn.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Runtime.Caching;
using Peltafen.Compliance.Caching.Dto;

namespace Peltafen.Compliance.Caching
{
    [AbpAuthorize("Pages.Administration.Host.Maintenance")]
    public class CachingAppService : ComplianceAppServiceBase, ICachingAppService
    {
        private readonly ICacheManager _cacheManager;

        public CachingAppService(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public ListResultDto<CacheDto> GetAllCaches()
        {
            var caches = _cacheManager.GetAllCaches()
                .Select(cache => new CacheDto { Name = cache.Name })
                .ToList();

            return new ListResultDto<CacheDto>(caches);
        }

        public async Task ClearCache(EntityDto<string> input)
        {
            // input.Id is a cache name as returned by GetAllCaches.
            var cache = _cacheManager.GetCache(input.Id);
            await cache.ClearAsync();
        }

        public async Task ClearAllCaches()
        {
            // Caches are cleared one at a time, each awaited before the next, so an exception
            // stops the loop and leaves the later caches uncleared.
            foreach (var cache in _cacheManager.GetAllCaches())
            {
                await cache.ClearAsync();
            }
        }
    }
}
