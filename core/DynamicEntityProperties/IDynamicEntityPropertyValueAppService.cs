/*
 * Declares the service for the values that entities hold in their dynamic properties. Besides
 * single-value CRUD and listing by property, it reads all values of one entity instance, writes
 * whole value sets per property and entity, and clears one property's values on one entity.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.DynamicEntityPropertyValues.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    public interface IDynamicEntityPropertyValueAppService : IApplicationService
    {
        Task<DynamicEntityPropertyValueDto> Get(int id);

        Task<ListResultDto<DynamicEntityPropertyValueDto>> GetAll(GetAllInput input);

        Task Add(DynamicEntityPropertyValueDto input);

        Task Update(DynamicEntityPropertyValueDto input);

        Task Delete(int id);

        Task<GetAllDynamicEntityPropertyValuesOutput> GetAllDynamicEntityPropertyValues(GetAllDynamicEntityPropertyValuesInput input);

        Task InsertOrUpdateAllValues(InsertOrUpdateAllValuesInput input);

        Task CleanValues(CleanValuesInput input);
    }
}
