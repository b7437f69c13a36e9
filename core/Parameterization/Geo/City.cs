/*
 * Fully audited city row, so deleting it sets IsDeleted. A null TenantId means the row belongs to
 * the host.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.Parameterization.Geo
{
    /// <summary>
    /// A city; Code holds its postal code.
    /// </summary>
    public class City : FullAuditedEntity<long>, IMayHaveTenant
    {
        /// <summary>
        /// New cities start active; when the ORM loads a row, the stored value overwrites this
        /// default.
        /// </summary>
        public City()
        {
            IsActive = true;
        }

        public virtual int? TenantId { get; set; }

        /// <summary>
        /// Country and state are both stored on the row, so moving a city to a state in another
        /// country also needs CountryId changed.
        /// </summary>
        public virtual long CountryId { get; set; }

        public virtual long StateId { get; set; }

        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual string SubCode { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual string BankName { get; set; }

        public virtual int AFIPcode { get; set; }

        public virtual int AFIPManagement { get; set; }

        public virtual decimal AFIPLatitude { get; set; }

        public virtual decimal AFIPLongiude { get; set; }

        public virtual string AFIPProvince { get; set; }

        public virtual string AFIPState { get; set; }
    }
}
