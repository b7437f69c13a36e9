// Stand-in for Abp.ZeroCore's tenant entity.
using Abp.Authorization.Users;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.MultiTenancy
{
    public abstract class AbpTenant<TUser> : FullAuditedEntity<int>, IPassivable where TUser : AbpUserBase
    {
        protected AbpTenant()
        {
            IsActive = true;
        }

        protected AbpTenant(string tenancyName, string name) : this()
        {
            TenancyName = tenancyName;
            Name = name;
        }

        public virtual string TenancyName { get; set; }

        public virtual string Name { get; set; }

        public virtual int? EditionId { get; set; }

        /// <summary>
        /// The tenant's own database, stored encrypted; null when it shares the host's.
        /// </summary>
        public virtual string ConnectionString { get; set; }

        public virtual bool IsActive { get; set; }
    }
}
