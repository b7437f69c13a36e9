/*
 * Read model of a Descriptive entry: its table key, code, name and active flag, mapped from the
 * entity with a long Id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapFrom(typeof(Descriptive))]
    public class DescriptiveDto : EntityDto<long>
    {
        public string PartitionKey { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}
