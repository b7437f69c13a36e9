using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// The fields of a query, one for each segment it reads, made when first asked for.
    /// </summary>
    public class DatabaseObject
    {
        private readonly Dictionary<int, Field> _fields = new Dictionary<int, Field>();

        public Field this[int segmentId]
        {
            get
            {
                if (!_fields.TryGetValue(segmentId, out var field))
                {
                    field = new Field();
                    _fields[segmentId] = field;
                }

                return field;
            }
        }
    }
}
