using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Commons
{
    public class Empresa : FullAuditedEntity, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string Nombre { get; set; }

        public virtual string Email { get; set; }

        public virtual string ImageCorreo { get; set; }

        public virtual string Web { get; set; }

        public virtual string BackgroundGraphicCard { get; set; }

        public virtual string BackgroundGraphicCertificate { get; set; }

        public virtual string TradeName { get; set; }

        public virtual string BussinesName { get; set; }

        public virtual string TaxId { get; set; }

        public virtual string Code { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual long? DescriptiveId { get; set; }
    }
}
