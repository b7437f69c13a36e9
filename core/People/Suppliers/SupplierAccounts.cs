using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace Peltafen.Compliance.People.Suppliers
{
    public class SupplierBankAccount : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long? SupplierId { get; set; }

        public virtual long? BankId { get; set; }

        public virtual string BankName { get; set; }

        public virtual string BranchName { get; set; }

        public virtual string Currency { get; set; }

        public virtual string AccountType { get; set; }

        public virtual string AccountNumber { get; set; }
    }

    public class SupplierDocument : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long SupplierId { get; set; }

        public virtual string FileName { get; set; }

        public virtual string FileToken { get; set; }

        public virtual string FileType { get; set; }

        public virtual DateTime? DocumentDate { get; set; }
    }

    /// <summary>
    /// The due diligence of a supplier as the supplier side sees it: its subject.
    /// </summary>
    public class SupplierDueDilligenceProcess : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long SubjectId { get; set; }

        public virtual int SubjectTenantId { get; set; }
    }
}
