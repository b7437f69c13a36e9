/*
 * Declares the service for a dynamic property's allowed values: read, add, update and delete by
 * id, and list every value of the property whose id comes in an EntityDto.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    public interface IDynamicPropertyValueAppService : IApplicationService
    {
        Task<DynamicPropertyValueDto> Get(int id);

        Task<ListResultDto<DynamicPropertyValueDto>> GetAllValuesOfDynamicProperty(EntityDto input);

        Task Add(DynamicPropertyValueDto dto);

        Task Update(DynamicPropertyValueDto dto);

        Task Delete(int id);
    }
}
