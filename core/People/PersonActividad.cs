using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// An economic activity of a person; one of them may be its main activity.
    /// </summary>
    public class PersonActividad : DataModelEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PersonId { get; set; }

        public virtual int PersonTenantId { get; set; }

        public virtual long DescriptiveId { get; set; }

        [NotMapped]
        public string DescriptiveDescription { get; set; }

        public virtual bool? ActividadPrincipal { get; set; }

        public virtual string CodigoActividad { get; set; }

        public virtual string NombreActividad { get; set; }

        public virtual string TipoActividad { get; set; }
    }
}
