/*
 * Application service for saved grid configurations. Each configuration is owned by the user who
 * created it and can be shared with the tenant. Changes are checked against the session user for
 * ownership, while creating, sharing and duplicating are handed to the grid config manager. Each
 * write returns the row re-read by id and mapped to GridConfigDto. Listing and the Excel export
 * share one filter, so the spreadsheet always matches the list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Grids.Dto;
using Peltafen.Compliance.Grids.Exporting;
using Microsoft.AspNetCore.Mvc;

#endregion

namespace Peltafen.Compliance.Grids
{
    [AbpAuthorize]
    public class GridConfigAppService : ComplianceAppServiceBase, IGridConfigAppService
    {
        private readonly IRepository<GridConfig, long> _gridRepository;
        private readonly IGridConfigListExcelExporter _gridExporter;
        private readonly IGridConfigManager _gridConfigManager;

        public GridConfigAppService(IRepository<GridConfig, long> gridRepository,
            IGridConfigListExcelExporter gridExporter, IGridConfigManager gridConfigManager)
        {
            _gridRepository = gridRepository;
            _gridExporter = gridExporter;
            _gridConfigManager = gridConfigManager;
        }

        public async Task<GridConfigDto> Create(GridConfigCreateDto input)
        {
            var gridConfig = ObjectMapper.Map<GridConfig>(input);

            // The creator becomes the owner. This owner id is what Delete, Share, Update and the
            // list filter compare against.
            gridConfig.UserId = AbpSession.UserId;
            return Read((await _gridConfigManager.CreateAsync(gridConfig)).Id);
        }

        public async Task Delete(long id)
        {
            // Ownership is part of the predicate, so an id owned by someone else matches no row
            // and the call returns quietly without an error.
            await _gridRepository.DeleteAsync(t => t.Id == id && t.UserId == AbpSession.GetUserId());
        }

        public async Task Share(long id, bool share)
        {
            // GetAsync throws for an unknown id. A known id owned by another user is refused with
            // a localized error before the manager is called.
            if ((await _gridRepository.GetAsync(id)).UserId != AbpSession.GetUserId())
            {
                throw new UserFriendlyException(L("NoExisteEntidad"));
            }

            await _gridConfigManager.ShareAsync(id, share);
        }

        public async Task<GridConfigDto> Update(GridConfigUpdateDto input)
        {
            var gridConfig = await _gridRepository.GetAsync(input.Id);
            if (gridConfig.UserId != AbpSession.GetUserId())
            {
                throw new UserFriendlyException(L("NoExisteEntidad"));
            }

            // Input values are copied onto the loaded entity, so fields the update DTO does not
            // map keep their stored values.
            ObjectMapper.Map(input, gridConfig);
            await _gridRepository.UpdateAsync(gridConfig);

            return Read(input.Id);
        }

        [HttpGet]
        public GridConfigDto Read(long id)
        {
            return ObjectMapper.Map<GridConfigDto>(_gridRepository.Get(id));
        }

        public async Task<GridConfigDto> Duplicate(long id)
        {
            var duplicate = await _gridConfigManager.DuplicateAsync(id);
            return Read(duplicate.Id);
        }

        public async Task<PagedResultDto<GridConfigListDto>> GetUserConfigs(
            GridConfigListFilterDto input)
        {
            var userIdentifier = AbpSession.ToUserIdentifier();
            var filter = input.Filter;

            var query = _gridRepository.GetAll()
                .Include(t => t.User);

            // All rows are loaded with their User and then filtered in memory. A row is kept when
            // the session user owns it or it is shared with the tenant, and its name contains the
            // filter. Contains is case-sensitive here, so filter "Sales" keeps "Sales Q1" but not
            // "sales q1". An empty filter keeps every visible row.
            var gridConfigs = (await query.ToListAsync())
                .Where(t => (t.UserId == userIdentifier.UserId || t.ShareWithTenant)
                            && (string.IsNullOrEmpty(filter) || t.Name.Contains(filter)))
                .ToList();

            // The total count is the size of the filtered list, because every matching row is
            // returned in a single page.
            return new PagedResultDto<GridConfigListDto>(
                gridConfigs.Count,
                ObjectMapper.Map<List<GridConfigListDto>>(gridConfigs));
        }

        public async Task<FileDto> GetUserConfigsToExcel(GridConfigListFilterDto input)
        {
            var userConfigs = await GetUserConfigs(input);
            return _gridExporter.ExportToFile(userConfigs.Items.ToList());
        }
    }
}
