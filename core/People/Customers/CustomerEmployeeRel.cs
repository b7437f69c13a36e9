using Abp.Domain.Entities;

namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A customer supervised by an employee.
    /// </summary>
    public class CustomerEmployeeRel : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual int? EmployeeId { get; set; }

        public virtual int? CustomerId { get; set; }
    }
}
