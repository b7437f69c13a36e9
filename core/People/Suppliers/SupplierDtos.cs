/*
 * Data shapes for supplier screens and services. They include a flattened supplier view with due
 * diligence state, AutoMapper DTOs and edit inputs for the Supplier, SupplierBankAccount and
 * SupplierDocument entities, paged list inputs, and due diligence process listings. Mapping
 * direction follows the attribute: AutoMapFrom types only read entities, AutoMapTo types only
 * write them, and AutoMap types do both. Several DTOs embed entities or DynFormData directly
 * instead of copying fields, so they expose the entity's own shape.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.People.Suppliers
{
    /// <summary>
    /// A supplier as the due diligence report shows it; identification types and numbers are lists joined by "||".
    /// </summary>
    public class SupplierDto
    {
        public int TenantId { get; set; }

        public PersonTipos PersonTipo { get; set; }

        public string BusinessName { get; set; }

        public string BusinessCommercialTradeName { get; set; }

        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string Surname { get; set; }

        public string Name { get; set; }

        public string NationalidadNombrePais { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public long Id { get; set; }

        /// <summary>
        /// The supplier's own mapped fields, kept beside the person-level fields of this view.
        /// </summary>
        public SupplierDto2 Supplier { get; set; }

        public DynFormData DynFormData { get; set; }

        /// <summary>
        /// The customers of the supplier's person.
        /// </summary>
        public List<CustomerDto> Associations { get; set; }

        public bool AreFilesUploaded { get; set; }

        public bool IdAsentado { get; set; }

        public bool? TradeHistoryResult { get; set; }

        public bool IsConvertibleIntoCustomer { get; set; }

        public string[] SupplierSucursalId { get; set; }

        public string IdentificationTypeName { get; set; }

        /// <summary>
        /// The due diligence fields from here on are mostly nullable, so a supplier with no process
        /// can still be represented.
        /// </summary>
        public DueDilligenceProcessResult? DDPResult { get; set; }

        public long? DueDilligenceProcessId { get; set; }

        public DueDilligenceProcessType? DueDilligenceProcessTypes { get; set; }

        public int? DueDilligenceProcessStatus { get; set; }

        public long? DueDilligenceProcessProvider { get; set; }

        public DateTime? DueDilligenceRequestDate { get; set; }

        public string DueDiligenceRequestUserName { get; set; }

        public bool DueDilligenceIdAsentado { get; set; }

        public List<Descriptive> DDPDocumentTypeTemplateListAndTexts { get; set; }

        public DDPScreenResolvedDto DDPScreen { get; set; }

        public List<DefinedDocument> DDPRiskDocuments { get; set; }

        public bool DDPEnabledState { get; set; }
    }

    /// <summary>
    /// Output only; AutoMapper fills same-named properties, so Supplier fields not declared here
    /// are left out.
    /// </summary>
    [AutoMapFrom(typeof(Supplier))]
    public class SupplierDto2 : EntityDto<long>
    {
        public int TenantId { get; set; }

        public long? PersonId { get; set; }

        public int? PersonIdTenantId { get; set; }

        public string PersonType { get; set; }

        public string PersonNumeroDocumentoFiscal { get; set; }

        public string Codigo { get; set; }

        public string SupplierName { get; set; }

        public int? CompanyId { get; set; }

        public int? EbankAltaTenantId { get; set; }

        public int? State { get; set; }

        public long? MainDomicilioId { get; set; }

        public DueDilligenceProcessResult? DueDilligenceResult { get; set; }

        /// <summary>
        /// Filled by the mapping only if the entity has a member of this name; otherwise it stays
        /// null.
        /// </summary>
        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Only members whose names match a Supplier property are copied onto the entity; the rest
    /// reach the service only as request data.
    /// </summary>
    [AutoMapTo(typeof(Supplier))]
    public class SupplierEditInput
    {
        public long? Id { get; set; }

        public long? PersonId { get; set; }

        public int? PersonIdTenantId { get; set; }

        public string PersonType { get; set; }

        public string PersonNumeroDocumentoFiscal { get; set; }

        public string Codigo { get; set; }

        public string SupplierName { get; set; }

        public string ParentListCode { get; set; }

        public string ParentListValue { get; set; }

        public string LegalTypeCode { get; set; }

        public int? EbankAltaTenantId { get; set; }

        public int? SucursalId { get; set; }

        public long? RegisterPspId { get; set; }

        public long? LastModifierUserId { get; set; }

        public bool? IsFromIntranet { get; set; }

        public bool? NotSetPersonTaxDataFlag { get; set; }

        public string RTN { get; set; }

        public long? CustomerKycId { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Maps both ways; BankIdDescription and BankAccountType are not carried onto
    /// SupplierBankAccount, which declares neither.
    /// </summary>
    [AutoMap(typeof(SupplierBankAccount))]
    public class SupplierBankAccountDto : EntityDto<long>
    {
        public long? SupplierId { get; set; }

        public long? BankId { get; set; }

        public string BankIdDescription { get; set; }

        public string BankCode { get; set; }

        public string BankName { get; set; }

        public string BranchName { get; set; }

        public string Currency { get; set; }

        public string SwiftCode { get; set; }

        public string AccountName { get; set; }

        public string AccountType { get; set; }

        public string AccountNumber { get; set; }

        public string BankAccountType { get; set; }

        public string ACHAccount { get; set; }

        public string ACHRoute { get; set; }

        public string ACHRouteACH { get; set; }

        public string BankAdress { get; set; }

        public string BankCity { get; set; }

        public string CBU { get; set; }

        public string CBUCode { get; set; }

        public string IBAN { get; set; }

        public string IntermediaryAccount { get; set; }

        public string IntermediaryBankCode { get; set; }

        public string IntermediaryBankAdress { get; set; }

        public string IntermediaryBankName { get; set; }

        public string IntermediarySwiftCode { get; set; }

        public string ExternalComment { get; set; }

        public EBankVisibilityLevel EBankVisibilityLevel { get; set; }

        /// <summary>
        /// Holds the whole entity in addition to the copied fields, so the account travels in both
        /// forms.
        /// </summary>
        public SupplierBankAccount Account { get; set; }
    }

    public class SupplierBankAccountEditInput
    {
        /// <summary>
        /// Separate from Account.Id, which the DTO also carries through EntityDto.
        /// </summary>
        public long? Id { get; set; }

        public SupplierBankAccountDto Account { get; set; }
    }

    /// <summary>
    /// PagedResultRequestDto adds SkipCount and MaxResultCount for paging.
    /// </summary>
    public class SupplierBankAccountListInput : PagedResultRequestDto
    {
        public long? SupplierId { get; set; }

        public int SupplierIdTenantId { get; set; }

        public int HostPortalSource { get; set; }
    }

    /// <summary>
    /// Has no AutoMapper attribute; Types and ListValuesClient carry lookup lists alongside the
    /// document fields.
    /// </summary>
    public class SupplierDocumentDto
    {
        public long Id { get; set; }

        public long SupplierId { get; set; }

        public long DefinedDocumentId { get; set; }

        public string DefinedDocumentText { get; set; }

        public string DefinedDocumentIdCode { get; set; }

        public string Comment { get; set; }

        public string FileName { get; set; }

        public string FileToken { get; set; }

        public string FileType { get; set; }

        public string DocumentName { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? DocumentEndDate { get; set; }

        public int VersionType { get; set; }

        public List<DefinedDocument> Types { get; set; }

        public DynFormData valueInDynamicForm { get; set; }

        public List<Descriptive> ListValuesClient { get; set; }
    }

    /// <summary>
    /// Maps from SupplierDocument only. DefinedDocumentId is nullable here though the entity's is
    /// not, and the stored file's name, token and type are left out in favour of File.
    /// </summary>
    [AutoMapFrom(typeof(SupplierDocument))]
    public class SupplierDocumentEditDto : EntityDto<long>
    {
        public long SupplierId { get; set; }

        public string DefinedDocumentCode { get; set; }

        public long? DefinedDocumentId { get; set; }

        public string DefinedDocumentText { get; set; }

        public string Comment { get; set; }

        public DateTime? DocumentDate { get; set; }

        public DateTime? DocumentEndDate { get; set; }

        public int VersionType { get; set; }

        public int DocumentType { get; set; }

        public EBankVisibilityLevel EBankVisibilityLevel { get; set; }

        public FileDto File { get; set; }

        public List<DefinedDocument> Types { get; set; }
    }

    public class SupplierDocumentEditInput
    {
        public long Id { get; set; }

        /// <summary>
        /// Carries the entity itself rather than a DTO, with Id beside it.
        /// </summary>
        public SupplierDocument Document { get; set; }
    }

    /// <summary>
    /// Paged like the bank account list, with the same supplier and tenant keys.
    /// </summary>
    public class SupplierDocumentListInput : PagedResultRequestDto
    {
        public long? SupplierId { get; set; }

        public int SupplierIdTenantId { get; set; }

        public int? SupplierIpTenanatId { get; set; }

        public int HostPortalSource { get; set; }

        public long? CalifiedTypeId { get; set; }
    }

    public class CanceledByUser
    {
        public long Id { get; set; }

        public string EmailAddress { get; set; }
    }

    public class SupplierDueDilligenceProcessDto
    {
        public long Id { get; set; }

        public long CustomerId { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Not nullable here, unlike the filter in SupplierDueDilligenceProcessListInput, so every
        /// row carries a result value.
        /// </summary>
        public DueDilligenceProcessResult DueDilligenceResult { get; set; }

        public DateTime? RequestDate { get; set; }

        public DateTime? StatusDate { get; set; }

        public DateTime CustomerLegalIdentityDate { get; set; }

        public int PersonRiskLevel { get; set; }

        public CanceledByUser CanceledByUser { get; set; }

        public bool? CustomerTradeHistoryResult { get; set; }

        public string AccountHolder { get; set; }

        public string AccountHolderEmail { get; set; }

        public string CancelNotes { get; set; }

        public string CreatorUserEmail { get; set; }

        public string CreatorUserProfilePictureId { get; set; }

        public string CustomerLegalIdentityName { get; set; }

        public string CustomerState { get; set; }

        public string PersonCode { get; set; }
    }

    public class SupplierDueDilligenceProcessListInput : PagedResultRequestDto
    {
        /// <summary>
        /// SearchText, RiskLevel and DueDilligenceResult are nullable, while PersonIdTenantId is
        /// not.
        /// </summary>
        public string SearchText { get; set; }

        public int PersonIdTenantId { get; set; }

        public int? RiskLevel { get; set; }

        public DueDilligenceProcessResult? DueDilligenceResult { get; set; }
    }

    public class SupplierExternalFormDto
    {
        public long Id { get; set; }

        public long? tradeInformation { get; set; }

        public DateTime? uploadedTradedTime { get; set; }

        public List<Descriptive> DescriptiveList { get; set; }
    }

    /// <summary>
    /// What the due diligence form of a supplier shows: the supplier, its process in course, the tenant's matrices
    /// and the tree of the due diligence steps.
    /// </summary>
    public class SupplierDueDilligenceFormDto
    {
        /// <summary>
        /// Embeds the Supplier and DueDilligenceProcess entities themselves, so callers get them
        /// with whatever navigation properties were loaded.
        /// </summary>
        public Supplier Supplier { get; set; }

        public DueDilligenceProcess DueDilligenceProcess { get; set; }

        public MatrixConfiguration[] MatrixConfiguration { get; set; }

        /// <summary>
        /// The step tree arrives as one ready JSON string, which the receiver parses itself.
        /// </summary>
        public string TreeDataJson { get; set; }
    }
}
