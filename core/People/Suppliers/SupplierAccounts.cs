/*
 * Tenant-owned entities around a supplier: bank accounts, uploaded documents, due diligence
 * records and their documents, trade history requests, and supplier-to-sucursal links. Most are
 * full-audited, so ABP records who created, changed and soft-deleted each row and hides deleted
 * rows from queries. IMustHaveTenant keeps each tenant's rows apart. Most of them refer to the
 * supplier by a plain id rather than a navigation property.
 */
using System;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.People.Suppliers
{
    public class SupplierBankAccount : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// Nullable here but not on SupplierDocument, so an account row can exist with no supplier
        /// set.
        /// </summary>
        public virtual long? SupplierId { get; set; }

        public virtual long? BankId { get; set; }

        public virtual string BankCode { get; set; }

        public virtual string BankName { get; set; }

        public virtual string BranchName { get; set; }

        public virtual string Currency { get; set; }

        public virtual string SwiftCode { get; set; }

        public virtual string AccountName { get; set; }

        public virtual string AccountType { get; set; }

        public virtual string AccountNumber { get; set; }

        public virtual string ACHAccount { get; set; }

        public virtual string ACHRoute { get; set; }

        public virtual string ACHRouteACH { get; set; }

        public virtual string BankAdress { get; set; }

        public virtual string BankCity { get; set; }

        public virtual string CBU { get; set; }

        public virtual string CBUCode { get; set; }

        public virtual string IBAN { get; set; }

        public virtual string IntermediaryAccount { get; set; }

        public virtual string IntermediaryBankCode { get; set; }

        public virtual string IntermediaryBankAdress { get; set; }

        public virtual string IntermediaryBankName { get; set; }

        public virtual string IntermediarySwiftCode { get; set; }

        public virtual string ExternalComment { get; set; }

        public virtual EBankVisibilityLevel EBankVisibilityLevel { get; set; }
    }

    public class SupplierDocument : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual long SupplierId { get; set; }

        public virtual long DefinedDocumentId { get; set; }

        /// <summary>
        /// Stored beside DefinedDocumentId, so the document type's text is kept with the row
        /// itself.
        /// </summary>
        public virtual string DefinedDocumentText { get; set; }

        public virtual string Comment { get; set; }

        public virtual string FileName { get; set; }

        /// <summary>
        /// FileName, FileToken and FileType describe the stored file; this row holds no file
        /// content.
        /// </summary>
        public virtual string FileToken { get; set; }

        public virtual string FileType { get; set; }

        public virtual DateTime? DocumentDate { get; set; }

        public virtual DateTime? DocumentEndDate { get; set; }

        public virtual int VersionType { get; set; }

        public virtual int DocumentType { get; set; }

        public virtual EBankVisibilityLevel EBankVisibilityLevel { get; set; }
    }

    /// <summary>
    /// The due diligence of a supplier as the supplier side sees it: its subject and the document of its negation.
    /// </summary>
    public class SupplierDueDilligenceProcess : FullAuditedEntity<long>, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        /// <summary>
        /// The subject has its own tenant id, which can differ from TenantId, the tenant that owns
        /// this row.
        /// </summary>
        public virtual long SubjectId { get; set; }

        public virtual int SubjectTenantId { get; set; }

        /// <summary>
        /// Nullable foreign key for StateDocumentNegation; EF pairs the two by naming convention.
        /// </summary>
        public virtual long? StateDocumentNegationId { get; set; }

        public virtual SupplierDueDilligenceDocument StateDocumentNegation { get; set; }
    }

    /// <summary>
    /// A document of a supplier's due diligence; its file is named in FileData.
    /// </summary>
    public class SupplierDueDilligenceDocument : DynFormDataEntity, IMustHaveTenant
    {
        public virtual int TenantId { get; set; }

        public virtual string FileData { get; set; }
    }

    /// <summary>
    /// A supplier whose trade history was asked for.
    /// </summary>
    public class SupplierInTradeHistory : CreationAuditedEntity<long>, IMustHaveTenant
    {
        /// <summary>
        /// The class is only creation-audited: it records when and by whom the request was made and
        /// has no soft-delete fields.
        /// </summary>
        public virtual int TenantId { get; set; }

        public virtual long SupplierId { get; set; }
    }

    /// <summary>
    /// Links a supplier to a SucursalId and has no tenant or audit fields, so the tenant filter
    /// doesn't apply to it; Supplier.Sucursales collects these rows by SupplierId through EF
    /// convention.
    /// </summary>
    public class SuppliersSucursal : Entity<long>
    {
        public virtual long SupplierId { get; set; }

        public virtual int SucursalId { get; set; }
    }
}
