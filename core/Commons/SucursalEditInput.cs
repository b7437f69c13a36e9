/*
 * Create-or-update input mapped onto Sucursal. EmpresaId ties the branch to a company, and the
 * location ids stay null when none is chosen.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapTo(typeof(Sucursal))]
    public class SucursalEditInput
    {
        public int Id { get; set; }

        public int EmpresaId { get; set; }

        public string BranchOfficeName { get; set; }

        public string BranchOfficeCode { get; set; }

        public string Code { get; set; }

        public bool IsActive { get; set; }

        public long? CountryId { get; set; }

        public long? StateId { get; set; }

        public long? CityId { get; set; }
    }
}
