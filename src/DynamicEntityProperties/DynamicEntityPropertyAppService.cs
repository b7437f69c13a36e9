using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.DynamicEntityProperties;
using Abp.Extensions;
using Peltafen.Compliance.DynamicEntityProperties.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    /// <summary>
    /// Class-level permission gates every method; methods with their own attribute need that
    /// permission as well, since ABP checks both levels.
    /// </summary>
    [AbpAuthorize("Pages.Administration.DynamicEntityProperties")]
    public class DynamicEntityPropertyAppService: ComplianceAppServiceBase, IDynamicEntityPropertyAppService
    {
        private readonly IDynamicEntityPropertyManager _dynamicEntityPropertyManager;

        public DynamicEntityPropertyAppService(
            IDynamicEntityPropertyManager dynamicEntityPropertyManager)
        {
            _dynamicEntityPropertyManager = dynamicEntityPropertyManager;
        }

        /// <summary>
        /// Gets a DynamicEntityProperty with given id
        /// </summary>
        /// <param name="id">Id of the DynamicEntityProperty to get</param>
        /// <returns>Requested DynamicEntityProperty</returns>
        public async Task<DynamicEntityPropertyDto> Get(int id)
        {
            return ObjectMapper.Map<DynamicEntityPropertyDto>(
                await _dynamicEntityPropertyManager.GetAsync(id));
        }
        
        /// <summary>
        /// Gets all DynamicEntityProperties of an entity
        /// </summary>
        /// <returns>All DynamicEntityProperties of an entity</returns>
        public async Task<ListResultDto<DynamicEntityPropertyDto>> GetAllPropertiesOfAnEntity(DynamicEntityPropertyGetAllInput input)
        {
            // EntityFullName is passed through unchecked; which definitions match is decided by
            // the manager.
            var dynamicEntityProperties = await _dynamicEntityPropertyManager
                .GetAllPropertiesOfAnEntityAsync(input.EntityFullName);

            return new ListResultDto<DynamicEntityPropertyDto>(ObjectMapper.Map<List<DynamicEntityPropertyDto>>(dynamicEntityProperties));
        }

        /// <summary>
        /// Gets all DynamicProperties of current context database
        /// </summary>
        /// <returns>All DynamicProperties of current context database</returns>
        public async Task<ListResultDto<DynamicEntityPropertyDto>> GetAll()
        {
            var dynamicEntityProperties = await _dynamicEntityPropertyManager.GetAllAsync();

            return new ListResultDto<DynamicEntityPropertyDto>(ObjectMapper.Map<List<DynamicEntityPropertyDto>>(dynamicEntityProperties));
        }

        /// <summary>
        /// Create new DynamicEntityProperty
        /// </summary>
        /// <param name="dto">Input of the method (All properties should be filled)</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityProperties.Create")]
        public async Task Add(DynamicEntityPropertyDto dto)
        {
            // The dto is mapped into a new entity, so every field the mapping copies comes from
            // the caller as sent.
            await _dynamicEntityPropertyManager.AddAsync(ObjectMapper.Map<DynamicEntityProperty>(dto));
        }

        /// <summary>
        /// Updates a DynamicEntityProperty
        /// </summary>
        /// <param name="dto">Input of the method (All properties should be filled)</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityProperties.Edit")]
        public async Task Update(DynamicEntityPropertyDto dto)
        {
            // Unlike the value service, this maps the dto into a fresh entity instead of loading
            // the stored one first, so fields missing from the dto are sent to the manager as
            // their defaults.
            await _dynamicEntityPropertyManager.UpdateAsync(ObjectMapper.Map<DynamicEntityProperty>(dto));
        }

        /// <summary>
        /// Deletes a DynamicEntityProperty with given id
        /// </summary>
        /// <param name="id">Id of the DynamicEntityProperty to delete</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityProperties.Delete")]
        public async Task Delete(int id)
        {
            await _dynamicEntityPropertyManager.DeleteAsync(id);
        }

        /// <summary>
        /// Gets all entities (with full name) which has at least one dynamic property
        /// </summary>
        /// <returns>All entities (with full name) which has at least one dynamic property</returns>
        public async Task<ListResultDto<GetAllEntitiesHasDynamicPropertyOutput>> GetAllEntitiesHasDynamicProperty()
        {
            // Each entry is one stored definition, so an entity with several properties can appear
            // more than once in the output.
            var entityList = await _dynamicEntityPropertyManager.GetAllEntitiesHasDynamicPropertiesAsync();

            // ClrTypeName is the text after the last dot of the full name, so "A.B.Invoice" gives
            // "Invoice"; a name with no dot is returned whole. Results are sorted by that short
            // name, not by the full name.
            return new ListResultDto<GetAllEntitiesHasDynamicPropertyOutput>(entityList.Select(x => new GetAllEntitiesHasDynamicPropertyOutput
            {
                EntityFullName = x.EntityFullName,
                ClrTypeName = x.EntityFullName.Split(".", StringSplitOptions.None).Last()
            })
                .OrderBy(entityDto => entityDto.ClrTypeName)
                .ToList());
        }
    }
}
