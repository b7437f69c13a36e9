/*
 * The result of reading all dynamic property values of one entity instance. For each property it
 * gives the name, every value its input type offers and the values selected.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.DynamicEntityPropertyValues.Dto
{
    public class GetAllDynamicEntityPropertyValuesOutput
    {
        /// <summary>
        /// Starts as an empty list, so a result with no properties is empty rather than null.
        /// </summary>
        public List<GetAllDynamicEntityPropertyValuesOutputItem> Items { get; set; } = new List<GetAllDynamicEntityPropertyValuesOutputItem>();
    }

    public class GetAllDynamicEntityPropertyValuesOutputItem
    {
        public int DynamicEntityPropertyId { get; set; }

        public string PropertyName { get; set; }

        public List<string> AllValuesInputTypeHas { get; set; }

        public List<string> SelectedValues { get; set; }
    }
}
