/*
 * Create-or-update input mapped onto a Descriptive entry; Id is a plain long with no null case.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapTo(typeof(Descriptive))]
    public class DescriptiveEditInput
    {
        public long Id { get; set; }

        public string PartitionKey { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}
