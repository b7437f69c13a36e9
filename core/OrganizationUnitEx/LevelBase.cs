using Abp.Domain.Entities;

namespace Peltafen.Compliance.OrganizationUnitEx
{
    /// <summary>
    /// Holds the level's number, which C# does not let <see cref="Level"/> declare under its own name.
    /// </summary>
    public abstract class LevelBase : Entity<long>
    {
        public virtual int Level { get; set; }
    }
}
