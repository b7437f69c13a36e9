using Abp.Domain.Entities;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// An input value a tenant's imports read for a repository column, and the value stored for it.
    /// </summary>
    public class RepositoryColumnOptionsMappings : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string RepositoryName { get; set; }

        public virtual string ColumnName { get; set; }

        public virtual string InputValue { get; set; }

        public virtual string OutputValue { get; set; }
    }
}
