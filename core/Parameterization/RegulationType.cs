/*
 * A named regulation type that RegulationParameter rows point to.
 */
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Parameterization
{
    public class RegulationType : Entity<long>
    {
        public virtual string Name { get; set; }
    }
}
