/*
 * Declares the service that manages dynamic property definitions by int id. It also looks up an
 * allowed input type by name synchronously and returns it as ABP's IInputType.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.UI.Inputs;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    public interface IDynamicPropertyAppService : IApplicationService
    {
        Task<DynamicPropertyDto> Get(int id);

        Task<ListResultDto<DynamicPropertyDto>> GetAll();

        Task Add(DynamicPropertyDto dto);

        Task Update(DynamicPropertyDto dto);

        Task Delete(int id);

        IInputType FindAllowedInputType(string name);
    }
}
