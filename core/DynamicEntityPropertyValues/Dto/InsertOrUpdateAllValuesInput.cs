/*
 * Input for writing values in bulk: each item gives a dynamic property, an entity instance by
 * string id and the full list of values for that pair.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    public class InsertOrUpdateAllValuesInput
    {
        public List<InsertOrUpdateAllValuesInputItem> Items { get; set; }
    }

    public class InsertOrUpdateAllValuesInputItem
    {
        public int DynamicPropertyId { get; set; }

        public string EntityId { get; set; }

        public List<string> Values { get; set; }
    }
}
