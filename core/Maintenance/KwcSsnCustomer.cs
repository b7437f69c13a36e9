using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;

namespace Peltafen.Compliance.Maintenance
{
    /// <summary>
    /// A customer's identification kept for the attachment clean-up; the clean-up's SQL names the
    /// columns kwcName and ssn.
    /// </summary>
    [Table("KwcSsnCustomers")]
    public class KwcSsnCustomer : Entity<long>, IMustHaveTenant
    {
        public int TenantId { get; set; }

        [Column("kwcname")]
        public string KwcName { get; set; }

        [Column("ssn")]
        public string Ssn { get; set; }

        public string Location { get; set; }

        public string City { get; set; }

        public string Plz { get; set; }
    }
}
