/*
 * Create-or-update input mapped onto Empresa; Id is an int to match the entity's key.
 */
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    [AutoMapTo(typeof(Empresa))]
    public class EmpresaEditInput
    {
        public int Id { get; set; }

        public string TradeName { get; set; }

        public string BussinesName { get; set; }

        public string TaxId { get; set; }

        public string Code { get; set; }

        public bool IsActive { get; set; }
    }
}
