/*
 * Serves single-value and bulk operations on the values stored for dynamic entity properties.
 * Writes need a per-action permission on top of the class-level one. Single-value calls map
 * between DTOs and entities and hand off to the value manager. GetAllDynamicEntityPropertyValues
 * combines three managers into one item per property: the entity's property list, the values
 * stored for one entity instance, and each dynamic property's allowed values.
 * InsertOrUpdateAllValues and CleanValues rewrite an entity's values by clearing them and then,
 * for the former, adding the new ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.DynamicEntityProperties;
using Abp.Linq;
using Peltafen.Compliance.DynamicEntityProperties.Dto;
using Peltafen.Compliance.DynamicEntityPropertyValues.Dto;

namespace Peltafen.Compliance.DynamicEntityProperties
{
    [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue")]
    public class DynamicEntityPropertyValueAppService: ComplianceAppServiceBase, IDynamicEntityPropertyValueAppService
    {
        private readonly IDynamicEntityPropertyValueManager _dynamicEntityPropertyValueManager;
        private readonly IDynamicPropertyValueManager _dynamicPropertyValueManager;
        private readonly IDynamicEntityPropertyManager _dynamicEntityPropertyManager;
        private readonly IDynamicEntityPropertyDefinitionManager _dynamicEntityPropertyDefinitionManager;

        public DynamicEntityPropertyValueAppService(
            IDynamicEntityPropertyValueManager dynamicEntityPropertyValueManager,
            IDynamicPropertyValueManager dynamicPropertyValueManager,
            IDynamicEntityPropertyManager dynamicEntityPropertyManager,
            IDynamicEntityPropertyDefinitionManager dynamicEntityPropertyDefinitionManager)
        {
            _dynamicEntityPropertyValueManager = dynamicEntityPropertyValueManager;
            _dynamicPropertyValueManager = dynamicPropertyValueManager;
            _dynamicEntityPropertyManager = dynamicEntityPropertyManager;
            _dynamicEntityPropertyDefinitionManager = dynamicEntityPropertyDefinitionManager;
        }

        /// <summary>
        /// Gets a DynamicEntityPropertyValue with given id
        /// </summary>
        /// <param name="id">Id of the DynamicEntityPropertyValue to get</param>
        /// <returns>Requested DynamicEntityPropertyValue</returns>
        public async Task<DynamicEntityPropertyValueDto> Get(int id)
        {
            return ObjectMapper.Map<DynamicEntityPropertyValueDto>(
                await _dynamicEntityPropertyValueManager.GetAsync(id));
        }

        /// <summary>
        /// Gets all DynamicEntityPropertyValues of a dynamic property
        /// </summary>
        /// <returns>All DynamicEntityPropertyValues of the dynamic property</returns>
        public async Task<ListResultDto<DynamicEntityPropertyValueDto>> GetAll(GetAllInput input)
        {
            // Filters by the dynamic property id from the input, not by entity.
            var dynamicEntityPropertyValues = await _dynamicEntityPropertyValueManager
                .GetAllValuesOfDynamicPropertyId(input.DynamicPropertyId);

            return new ListResultDto<DynamicEntityPropertyValueDto>(ObjectMapper.Map<List<DynamicEntityPropertyValueDto>>(dynamicEntityPropertyValues));
        }

        /// <summary>
        /// Create new DynamicEntityPropertyValue
        /// </summary>
        /// <param name="input">Input of the method (All properties should be filled)</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Create")]
        public async Task Add(DynamicEntityPropertyValueDto input)
        {
            await _dynamicEntityPropertyValueManager.AddAsync(ObjectMapper.Map<DynamicEntityPropertyValue>(input));
        }

        /// <summary>
        /// Updates a DynamicEntityPropertyValue
        /// </summary>
        /// <param name="input">Input of the method (All properties should be filled)</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Edit")]
        public async Task Update(DynamicEntityPropertyValueDto input)
        {
            // Loads the stored entity and maps the DTO onto that same instance, unlike
            // DynamicEntityPropertyAppService.Update, which maps a fresh entity. Members the
            // mapping does not set keep their stored values.
            var entity = await _dynamicEntityPropertyValueManager.GetAsync(input.Id);
            ObjectMapper.Map(input, entity);
            await _dynamicEntityPropertyValueManager.UpdateAsync(entity);
        }

        /// <summary>
        /// Deletes a DynamicEntityPropertyValue with given id
        /// </summary>
        /// <param name="id">Id of the DynamicEntityPropertyValue to delete</param>
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Delete")]
        public async Task Delete(int id)
        {
            await _dynamicEntityPropertyValueManager.DeleteAsync(id);
        }

        /// <summary>
        /// Builds one output item per dynamic property defined for input.EntityFullName, in the
        /// order the manager returns them. Each item pairs the property's full list of allowed
        /// values with the values already stored for the entity instance input.EntityId.
        /// </summary>
        public async Task<GetAllDynamicEntityPropertyValuesOutput> GetAllDynamicEntityPropertyValues(GetAllDynamicEntityPropertyValuesInput input)
        {
            GetAllDynamicEntityPropertyValuesOutput output = new GetAllDynamicEntityPropertyValuesOutput();

            // Per-call cache keyed by DynamicPropertyId, because several entity properties can
            // point at the same dynamic property and each distinct id then needs only one fetch.
            // Example: entity properties 1, 2 and 3 with dynamic property ids 5, 5 and 7 cause two
            // lookups, and items 1 and 2 share one list instance.
            var localCacheOfDynamicPropertyValues = new Dictionary<int, List<string>>();

            async Task<List<string>> GetDynamicPropertyValues(int dynamicPropertyId)
            {
                if (localCacheOfDynamicPropertyValues.TryGetValue(dynamicPropertyId, out var values))
                {
                    return values;
                }

                var dynamicPropertyValues = await _dynamicPropertyValueManager.GetAllValuesOfDynamicPropertyAsync(dynamicPropertyId);

                // On a miss, only the Value strings are kept from the fetched records.
                localCacheOfDynamicPropertyValues[dynamicPropertyId] = dynamicPropertyValues
                    .Select(x => x.Value)
                    .ToList();

                return localCacheOfDynamicPropertyValues[dynamicPropertyId];
            }

            var dynamicProperties = await _dynamicEntityPropertyManager.GetAllPropertiesOfAnEntityAsync(input.EntityFullName);

            // Groups this entity instance's stored values by DynamicEntityPropertyId so each
            // property's selection becomes a dictionary lookup instead of a rescan. For example,
            // rows (1,a), (1,b) and (3,c) become {1:[a,b], 3:[c]}.
            var groupedDynamicEntityPropertyValues = (await _dynamicEntityPropertyValueManager.GetAllValuesOfEntityAsync(input.EntityId, input.EntityFullName))
                .GroupBy(value => value.DynamicEntityPropertyId)
                .ToDictionary(group => group.Key, items => items.Select(value => value.Value).ToList());

            // Properties are awaited one at a time, so no two lookups ever use the local cache at
            // once.
            foreach (var dynamicProperty in dynamicProperties)
            {
                // A property with no stored values gets an empty SelectedValues list rather than
                // null. Grouped values whose key matches no property in dynamicProperties never
                // reach the output.
                var outputItem = new GetAllDynamicEntityPropertyValuesOutputItem
                {
                    DynamicEntityPropertyId = dynamicProperty.Id,
                    PropertyName = dynamicProperty.DynamicProperty.PropertyName,
                    AllValuesInputTypeHas = await GetDynamicPropertyValues(dynamicProperty.DynamicPropertyId),
                    SelectedValues = groupedDynamicEntityPropertyValues.ContainsKey(dynamicProperty.Id)
                        ? groupedDynamicEntityPropertyValues[dynamicProperty.Id]
                        : new List<string>()
                };

                output.Items.Add(outputItem);
            }

            return output;
        }

        /// <summary>
        /// Both attributes apply, so a caller needs both the Create and the Edit permission.
        /// </summary>
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Create")]
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Edit")]
        public async Task InsertOrUpdateAllValues(InsertOrUpdateAllValuesInput input)
        {
            // Items are handled in order. A repeated DynamicPropertyId and EntityId pair ends with
            // only the last item's values, because its clean step removes what the earlier item
            // added.
            foreach (var item in input.Items)
            {
                // Clearing first makes each item replace the whole value set, so old values cannot
                // survive beside new ones. An item with an empty Values list ends with no values
                // at all.
                await _dynamicEntityPropertyValueManager.CleanValuesAsync(item.DynamicPropertyId, item.EntityId);

                foreach (var newValue in item.Values)
                {
                    // item.DynamicPropertyId is stored as DynamicEntityPropertyId, the same id
                    // that CleanValuesAsync received above, so the clean and the adds target the
                    // same rows.
                    await _dynamicEntityPropertyValueManager.AddAsync(new DynamicEntityPropertyValue
                    {
                        DynamicEntityPropertyId = item.DynamicPropertyId,
                        EntityId = item.EntityId,
                        Value = newValue
                    });
                }
            }
        }

        /// <summary>
        /// Removes the given property's values for the entity without adding any, through the same
        /// manager call that InsertOrUpdateAllValues makes before re-adding.
        /// </summary>
        [AbpAuthorize("Pages.Administration.DynamicEntityPropertyValue.Delete")]
        public async Task CleanValues(CleanValuesInput input)
        {
            await _dynamicEntityPropertyValueManager.CleanValuesAsync(input.DynamicPropertyId, input.EntityId);
        }
    }
}
