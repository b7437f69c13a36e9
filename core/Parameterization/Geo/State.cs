/*
 * Persistence entity for a state under a country. Like Country, it is audited and soft-deletable,
 * and it is owned by one tenant or by the host.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Parameterization.Geo
{
    public class State : FullAuditedEntity<long>, IMayHaveTenant
    {
        public State()
        {
            // New states start active, as countries do.
            IsActive = true;
        }

        public virtual int? TenantId { get; set; }

        /// <summary>
        /// The country is held only as this id. There is no navigation property, so nothing here
        /// checks that the Country row exists.
        /// </summary>
        public virtual long CountryId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual string SubCode { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual string BankName { get; set; }

        public virtual string AFIP { get; set; }

        public virtual string NACIONState { get; set; }

        public virtual string BASEState { get; set; }

        public virtual string IVA { get; set; }
    }
}
