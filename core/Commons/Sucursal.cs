using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// A branch of a company (Empresa); at most one branch of a company is its headquarter.
    /// </summary>
    public class Sucursal : FullAuditedEntity, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual int EmpresaId { get; set; }

        public virtual string BranchOfficeName { get; set; }

        public virtual string BranchOfficeCode { get; set; }

        public virtual string Code { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool IsHeadquarter { get; set; }

        public virtual long? CountryId { get; set; }

        public virtual long? StateId { get; set; }

        public virtual long? CityId { get; set; }
    }
}
