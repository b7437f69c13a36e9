/*
 * Serves the values of dynamic properties to application callers. A single value is read from the
 * value store, while listing and every write go through the value manager. DTOs and entities are
 * converted with the shared object mapper in both directions. The class-level permission guards
 * every method, and each write adds its own permission on top.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.DynamicEntityProperties;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    [AbpAuthorize(AppPermissions.Pages_Administration_DynamicPropertyValue)]

    public class DynamicPropertyValueAppService : ComplianceAppServiceBase, IDynamicPropertyValueAppService
    {
        private readonly IDynamicPropertyValueManager _dynamicPropertyValueManager;
        private readonly IDynamicPropertyValueStore _dynamicPropertyValueStore;

        public DynamicPropertyValueAppService(
            IDynamicPropertyValueManager dynamicPropertyValueManager,
           IDynamicPropertyValueStore dynamicPropertyValueStore)
        {
            _dynamicPropertyValueManager = dynamicPropertyValueManager;
            _dynamicPropertyValueStore = dynamicPropertyValueStore;
        }

        public async Task<DynamicPropertyValueDto> Get(int id)
        {
            var dynamicPropertyValue = await _dynamicPropertyValueStore.GetAsync(id);
            return ObjectMapper.Map<DynamicPropertyValueDto>(dynamicPropertyValue);
        }

        public async Task<ListResultDto<DynamicPropertyValueDto>> GetAllValuesOfDynamicProperty(EntityDto input)
        {
            // input.Id names the parent dynamic property, not a value, so this returns every value
            // attached to that property.
            var dynamicPropertyvalues = await _dynamicPropertyValueManager.GetAllValuesOfDynamicPropertyAsync(input.Id);

            var objectResult = dynamicPropertyvalues.Select(p => ObjectMapper.Map<DynamicPropertyValueDto>(p)).ToList();

            return new ListResultDto<DynamicPropertyValueDto>(objectResult);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicPropertyValue_Create)]
        public async Task Add(DynamicPropertyValueDto dto)
        {
            var input = ObjectMapper.Map<DynamicPropertyValue>(dto);

            await _dynamicPropertyValueManager.AddAsync(input);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicPropertyValue_Edit)]
        public async Task Update(DynamicPropertyValueDto dto)
        {
            // The entity is rebuilt from the DTO rather than loaded, so the DTO's Id chooses which
            // stored value is replaced.
            var input = ObjectMapper.Map<DynamicPropertyValue>(dto);

            await _dynamicPropertyValueManager.UpdateAsync(input);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicPropertyValue_Delete)]
        public async Task Delete(int id)
        {
            // Deletion works from the id alone, with no mapping step.
            await _dynamicPropertyValueManager.DeleteAsync(id);
        }
    }
}
