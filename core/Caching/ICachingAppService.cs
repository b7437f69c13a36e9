/*
 * Application service contract to list caches by name, clear one cache named by the string id of
 * an EntityDto, or clear all of them.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Caching.Dto;

namespace Peltafen.Compliance.Caching
{
    public interface ICachingAppService : IApplicationService
    {
        ListResultDto<CacheDto> GetAllCaches();

        Task ClearCache(EntityDto<string> input);

        Task ClearAllCaches();
    }
}
