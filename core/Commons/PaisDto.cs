/*
 * Read model of a country, mapped from Pais with its long Id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapFrom(typeof(Pais))]
    public class PaisDto : EntityDto<long>
    {
        public string PaisName { get; set; }

        public bool IsActive { get; set; }
    }
}
