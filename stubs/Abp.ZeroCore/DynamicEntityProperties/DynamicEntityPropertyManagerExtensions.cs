// Stand-in for the dynamic entity property manager calls the project makes in forms that Abp 10.5.1
// leaves out, answered through the managers and the stand-in stores.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Abp.DynamicEntityProperties
{
    public static class DynamicEntityPropertyManagerExtensions
    {
        public static Task<List<DynamicEntityProperty>> GetAllPropertiesOfAnEntityAsync(this IDynamicEntityPropertyManager manager, string entityFullName)
        {
            return manager.GetAllAsync(entityFullName);
        }

        /// <summary>
        /// One entry a stored entity property, so an entity with several properties comes more than once.
        /// </summary>
        public static Task<List<DynamicEntityProperty>> GetAllEntitiesHasDynamicPropertiesAsync(this IDynamicEntityPropertyManager manager)
        {
            return manager.GetAllAsync();
        }

        public static Task<List<DynamicEntityPropertyValue>> GetAllValuesOfEntityAsync(this IDynamicEntityPropertyValueManager manager, string entityId, string entityFullName)
        {
            return manager.GetValuesAsync(entityFullName, entityId);
        }

        public static Task<List<DynamicEntityPropertyValue>> GetAllValuesOfDynamicPropertyId(this IDynamicEntityPropertyValueManager manager, int dynamicPropertyId)
        {
            var store = (DynamicEntityPropertyValueStore)((DynamicEntityPropertyValueManager)manager).DynamicEntityPropertyValueStore;
            return store.GetAllValuesOfDynamicPropertyAsync(dynamicPropertyId);
        }
    }
}
