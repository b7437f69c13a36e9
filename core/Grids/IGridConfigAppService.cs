/*
 * Application operations on grid configurations: create, read, update, delete, share and
 * duplicate. It also lists the user's configurations that match a filter, or exports them to an
 * Excel file. Read is the only synchronous call.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Grids.Dto;

namespace Peltafen.Compliance.Grids
{
    public interface IGridConfigAppService : IApplicationService
    {
        Task<GridConfigDto> Create(GridConfigCreateDto input);

        Task Delete(long id);

        Task Share(long id, bool share);

        Task<GridConfigDto> Update(GridConfigUpdateDto input);

        GridConfigDto Read(long id);

        Task<GridConfigDto> Duplicate(long id);

        Task<PagedResultDto<GridConfigListDto>> GetUserConfigs(GridConfigListFilterDto input);

        Task<FileDto> GetUserConfigsToExcel(GridConfigListFilterDto input);
    }
}
