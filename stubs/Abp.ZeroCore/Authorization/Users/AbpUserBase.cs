// Stand-in for Abp.ZeroCore's user entity: the fields its Identity stores and managers use.
using System;
using System.Collections.Generic;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Abp.Authorization.Users
{
    public abstract class AbpUserBase : FullAuditedEntity<long>, IMayHaveTenant, IPassivable
    {
        public virtual int? TenantId { get; set; }

        public virtual string UserName { get; set; }

        public virtual string NormalizedUserName { get; set; }

        public virtual string EmailAddress { get; set; }

        public virtual string NormalizedEmailAddress { get; set; }

        public virtual string Name { get; set; }

        public virtual string Surname { get; set; }

        public virtual string Password { get; set; }

        public virtual string SecurityStamp { get; set; }

        public virtual bool IsEmailConfirmed { get; set; }

        public virtual string PhoneNumber { get; set; }

        public virtual bool IsPhoneNumberConfirmed { get; set; }

        public virtual bool IsTwoFactorEnabled { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual bool ShouldChangePasswordOnNextLogin { get; set; }

        public virtual int AccessFailedCount { get; set; }

        public virtual DateTime? LockoutEndDateUtc { get; set; }

        public virtual ICollection<UserRole> Roles { get; set; } = new List<UserRole>();

        /// <summary>
        /// Nothing here sets the full name, so it stays null, where Abp.ZeroCore's user builds it
        /// from Name and Surname.
        /// </summary>
        public virtual string FullName { get; protected set; }

        public virtual void SetNormalizedNames()
        {
            // Null names stay null here, where Abp.ZeroCore's user throws.
            NormalizedUserName = UserName?.ToUpperInvariant();
            NormalizedEmailAddress = EmailAddress?.ToUpperInvariant();
        }

        public virtual void Unlock()
        {
            AccessFailedCount = 0;
            LockoutEndDateUtc = null;
        }

        public virtual UserIdentifier ToUserIdentifier()
        {
            return new UserIdentifier(TenantId, Id);
        }
    }

    public abstract class AbpUser<TUser> : AbpUserBase where TUser : AbpUser<TUser>
    {
    }
}
