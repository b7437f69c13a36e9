using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// One version of the form of an entity: its controls, kept as JSON; a version in use is not deleted.
    /// </summary>
    public class DynamicFormConfig : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string EntityName { get; set; }

        public virtual int Version { get; set; }

        public virtual bool InUse { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual List<DynFormControl> Controls { get; set; } = new List<DynFormControl>();

        /// <summary>
        /// The tab of the entity's form this configuration shows (its name), where it goes and how.
        /// </summary>
        public virtual string Name { get; set; }

        public virtual string TabName { get; set; }

        public virtual string CssClass { get; set; }

        public virtual int Order { get; set; }

        public virtual IdentifierType IdentifierType { get; set; }

        [NotMapped]
        public List<DynFormControl> FormFields => Controls;
    }
}
