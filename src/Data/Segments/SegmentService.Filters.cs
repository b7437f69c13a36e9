using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;

namespace Peltafen.Compliance.Data.Segments
{
    public partial class SegmentService : ITransientDependency
    {
        /// <summary>
        /// The segment's filters as the data services take them: (property, operator, value, form control id).
        /// </summary>
        private static IEnumerable<(string, string, object, string)> GetSegmentedDataFilters(Segment segment)
        {
            return segment.Filters.Select(f => (f.Property, f.Operator, f.Value, f.DynFormControlId));
        }
    }
}
