// Stand-in for Abp.Zero's feature value rows: a value set for a tenant, or for an edition.
using Abp.Domain.Entities;

namespace Abp.Application.Features
{
    public class TenantFeatureSetting : Entity<long>, IMustHaveTenant
    {
        public TenantFeatureSetting()
        {
        }

        public TenantFeatureSetting(int tenantId, string name, string value)
        {
            TenantId = tenantId;
            Name = name;
            Value = value;
        }

        public virtual int TenantId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Value { get; set; }
    }

    public class EditionFeatureSetting : Entity<long>
    {
        public virtual int EditionId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Value { get; set; }
    }
}
