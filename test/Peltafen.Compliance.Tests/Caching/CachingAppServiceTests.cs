/*
 * Checks cache upkeep through the caching service: the host admin lists caches, clears one by name
 * and then clears all, while a tenant admin is refused.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Runtime.Caching;
using Peltafen.Compliance.Caching;
using Xunit;

namespace Peltafen.Compliance.Tests.Caching
{
    public class CachingAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public async Task Host_admin_lists_and_clears_caches()
        {
            LoginAsHostAdmin();
            var cacheManager = Resolve<ICacheManager>();
            // Two named caches each hold a key, so clearing one by name can be shown to leave the
            // other untouched.
            cacheManager.GetCache("First").Set("key", "value");
            cacheManager.GetCache("Second").Set("key", "value");
            var cachingAppService = Resolve<ICachingAppService>();

            var names = cachingAppService.GetAllCaches().Items.Select(c => c.Name).ToList();
            await cachingAppService.ClearCache(new EntityDto<string>("First"));

            Assert.Contains("First", names);
            Assert.Null(cacheManager.GetCache("First").GetOrDefault("key"));
            Assert.Equal("value", cacheManager.GetCache("Second").GetOrDefault("key"));

            await cachingAppService.ClearAllCaches();
            Assert.Null(cacheManager.GetCache("Second").GetOrDefault("key"));
        }

        [Fact]
        public async Task A_tenant_admin_is_refused_the_host_maintenance_permission()
        {
            var cachingAppService = Resolve<ICachingAppService>();

            // Without LoginAsHostAdmin the call runs as the default tenant session, which lacks
            // the host maintenance permission.
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => cachingAppService.ClearAllCaches());
        }
    }
}
