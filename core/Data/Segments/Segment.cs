using System.Collections.Generic;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.Data.Segments
{
    /// <summary>
    /// A named part of a model's rows: the rows of the model that meet its filters.
    /// </summary>
    public class Segment
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string EntityName { get; set; }

        /// <summary>
        /// The entity whose rows the segment selects.
        /// </summary>
        public string ModelName { get; set; }

        public string TableName { get; set; }

        public IEnumerable<string> Categories { get; set; } = new string[0];

        public List<SegmentFilter> Filters { get; set; } = new List<SegmentFilter>();

        public string CssClass { get; set; }

        public int Order { get; set; }

        public DynamicFormConfig FormConfig { get; set; }

        public RepositoryColumns Fields { get; set; }
    }
}
