using System.Collections.Generic;

namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A row of a model read by its data services: its values by property name.
    /// </summary>
    public class DataModel : Dictionary<string, object>, IDataModel
    {
        public object GetValue(string propertyName)
        {
            return propertyName != null && TryGetValue(propertyName, out var value) ? value : null;
        }
    }
}
