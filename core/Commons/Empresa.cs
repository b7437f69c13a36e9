using Abp.Domain.Entities;

namespace Peltafen.Compliance.Commons
{
    public class Empresa : Entity, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual string Nombre { get; set; }

        public virtual string Email { get; set; }

        public virtual string ImageCorreo { get; set; }

        public virtual string Web { get; set; }

        public virtual string BackgroundGraphicCard { get; set; }

        public virtual string BackgroundGraphicCertificate { get; set; }
    }
}
