/*
 * Exposes dynamic property definitions to application callers for listing, reading, adding,
 * changing and deleting, plus a lookup of allowed input types. Reads go straight to the property
 * store, while writes go through the property manager. Every method converts between the DTO and
 * the entity with the shared object mapper, so the two shapes must stay in step. Input-type lookup
 * uses the separate definition manager instead.
 */
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.DynamicEntityProperties;
using Abp.Extensions;
using Abp.UI.Inputs;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    /// <summary>
    /// Every method below needs this permission; Add, Update and Delete carry a further permission
    /// of their own, so a caller needs both.
    /// </summary>
    [AbpAuthorize(AppPermissions.Pages_Administration_DynamicProperties)]
    public class DynamicPropertyAppService : ComplianceAppServiceBase, IDynamicPropertyAppService
    {
        private readonly IDynamicPropertyManager _dynamicPropertyManager;
        private readonly IDynamicPropertyStore _dynamicPropertyStore;
        private readonly IDynamicEntityPropertyDefinitionManager _dynamicEntityPropertyDefinitionManager;

        public DynamicPropertyAppService(
            IDynamicPropertyManager dynamicPropertyManager,
            IDynamicPropertyStore dynamicPropertyStore,
            IDynamicEntityPropertyDefinitionManager dynamicEntityPropertyDefinitionManager)
        {
            _dynamicPropertyManager = dynamicPropertyManager;
            _dynamicPropertyStore = dynamicPropertyStore;
            _dynamicEntityPropertyDefinitionManager = dynamicEntityPropertyDefinitionManager;
        }

        public async Task<DynamicPropertyDto> Get(int id)
        {
            var dynamicProperty = await _dynamicPropertyStore.GetAsync(id);
            return ObjectMapper.Map<DynamicPropertyDto>(dynamicProperty);
        }

        public async Task<ListResultDto<DynamicPropertyDto>> GetAll()
        {
            var properties = await _dynamicPropertyStore.GetAllAsync();

            // Each stored property is mapped one at a time; an empty store gives an empty list
            // rather than null.
            return new ListResultDto<DynamicPropertyDto>(properties.Select(p => ObjectMapper.Map<DynamicPropertyDto>(p)).ToList());
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicProperties_Create)]
        public async Task Add(DynamicPropertyDto dto)
        {
            var input = ObjectMapper.Map<DynamicProperty>(dto);

           await _dynamicPropertyManager.AddAsync(input);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicProperties_Edit)]
        public async Task Update(DynamicPropertyDto dto)
        {
            // A fresh entity is built from the DTO rather than loaded first, so the DTO's Id
            // decides which stored property is changed, and the manager gets only what the DTO
            // held.
            var input = ObjectMapper.Map<DynamicProperty>(dto);

            await _dynamicPropertyManager.UpdateAsync(input);
        }

        [AbpAuthorize(AppPermissions.Pages_Administration_DynamicProperties_Delete)]
        public async Task Delete(int id)
        {
            await _dynamicPropertyManager.DeleteAsync(id);
        }

        public IInputType FindAllowedInputType(string name)
        {
            // The answer comes from the definition manager's configured input types, not from
            // saved properties, and the GetOrNull call can hand back null for a name it does not
            // know.
            return _dynamicEntityPropertyDefinitionManager.GetOrNullAllowedInputType(name);
        }
    }
}
