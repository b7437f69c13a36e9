using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A document of a customer: a file of one of the defined document types, with its dates.
    /// </summary>
    public class CustomerDocument : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long CustomerId { get; set; }

        public virtual long DefinedDocumentId { get; set; }

        public virtual string DefinedDocumentText { get; set; }

        public virtual string Comment { get; set; }

        public virtual string FileName { get; set; }

        public virtual string FileToken { get; set; }

        public virtual string FileType { get; set; }

        public virtual DateTime? DocumentDate { get; set; }

        public virtual DateTime? DocumentEndDate { get; set; }

        public virtual int VersionType { get; set; }

        public virtual int DocumentType { get; set; }

        public virtual EBankVisibilityLevel EBankVisibilityLevel { get; set; }
    }

    /// <summary>
    /// A KYC of a customer or a supplier; its form holds the KYC file ("KycFile") and the client type ("ClientType").
    /// </summary>
    public class CustomerKyc : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long? CustomerId { get; set; }

        public virtual long? SupplierId { get; set; }

        public virtual int? RiskAssessmentProjectTenantId { get; set; }
    }

    public class CommentAndStatusCustomerKyc : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long CustomerKycId { get; set; }

        public virtual string Comment { get; set; }

        public virtual int Status { get; set; }
    }

    /// <summary>
    /// A person related to a customer (CustomerIpId).
    /// </summary>
    public class CustomerIpPerson : Entity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long PersonId { get; set; }

        public virtual long? CustomerIpId { get; set; }
    }

    public class CustomersSucursal : Entity<long>
    {
        public virtual long CustomerId { get; set; }

        public virtual int SucursalId { get; set; }
    }
}
