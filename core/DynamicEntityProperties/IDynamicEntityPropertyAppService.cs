/*
 * Declares the application service that attaches dynamic properties to entity types. It reads one
 * link by int id, lists all links or those of one entity by full name, adds, updates and deletes
 * links, and lists the entities that have any.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    public interface IDynamicEntityPropertyAppService : IApplicationService
    {
        Task<DynamicEntityPropertyDto> Get(int id);

        Task<ListResultDto<DynamicEntityPropertyDto>> GetAllPropertiesOfAnEntity(DynamicEntityPropertyGetAllInput input);

        Task<ListResultDto<DynamicEntityPropertyDto>> GetAll();

        Task Add(DynamicEntityPropertyDto dto);

        Task Update(DynamicEntityPropertyDto dto);

        Task Delete(int id);

        Task<ListResultDto<GetAllEntitiesHasDynamicPropertyOutput>> GetAllEntitiesHasDynamicProperty();
    }
}
