/*
 * Read model of a branch office mapped from Sucursal: its company id, names, codes, flags and
 * optional country, state and city ids. IsHeadquarter appears here but not in the edit input.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapFrom(typeof(Sucursal))]
    public class SucursalDto : EntityDto
    {
        public int EmpresaId { get; set; }

        public string BranchOfficeName { get; set; }

        public string BranchOfficeCode { get; set; }

        public string Code { get; set; }

        public bool IsActive { get; set; }

        public bool IsHeadquarter { get; set; }

        public long? CountryId { get; set; }

        public long? StateId { get; set; }

        public long? CityId { get; set; }
    }
}
