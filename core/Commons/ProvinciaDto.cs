/*
 * Read model of a province with its country id and active flag, mapped from Provincia.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapFrom(typeof(Provincia))]
    public class ProvinciaDto : EntityDto<long>
    {
        public string ProvinciaName { get; set; }

        public long PaisId { get; set; }

        public bool IsActive { get; set; }
    }
}
