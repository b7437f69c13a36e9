/*
 * A named parameter that belongs to one RegulationType, linked both by foreign key and by
 * navigation property.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Parameterization
{
    public class RegulationParameter : Entity<long>
    {
        public virtual string Name { get; set; }

        public virtual long RegulationTypeId { get; set; }

        public virtual RegulationType RegulationType { get; set; }
    }
}
