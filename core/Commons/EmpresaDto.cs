/*
 * Read model of a company with trade and business names, tax id, code and active flag, mapped from
 * Empresa with its int Id.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapFrom(typeof(Empresa))]
    public class EmpresaDto : EntityDto
    {
        public string TradeName { get; set; }

        public string BussinesName { get; set; }

        public string TaxId { get; set; }

        public string Code { get; set; }

        public bool IsActive { get; set; }
    }
}
