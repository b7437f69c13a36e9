// Stand-in for Abp.ZeroCore's stored setting value (application, tenant or user level).
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Configuration
{
    public class Setting : AuditedEntity<long>, IMayHaveTenant
    {
        public virtual int? TenantId { get; set; }

        public virtual long? UserId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Value { get; set; }
    }
}
