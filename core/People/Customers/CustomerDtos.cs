/*
 * Data shapes for customers, their documents and their KYC records. ABP's AutoMap attributes let
 * AutoMapper copy same-named members: CustomerDto, CustomerDocumentEditDto and CustomerKycDto are
 * filled from their entities. CustomerEditInput extends CustomerDto and is copied back onto a
 * Customer. Members with no matching source are left for the calling code to set. The list inputs
 * and result wrappers have no mapping and are built by hand.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Dto;

namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A customer as the KYC report shows it; identification types and numbers are lists joined by "||".
    /// </summary>
    [AutoMapFrom(typeof(Customer))]
    public class CustomerDto
    {
        public long? Id { get; set; }

        public int TenantId { get; set; }

        public PersonTipos PersonTipo { get; set; }

        public string BusinessName { get; set; }

        /// <summary>
        /// Read-only alias that always returns BusinessName and cannot be set, so mapping has
        /// nothing to write here.
        /// </summary>
        public string RazonSocial => BusinessName;

        public string BusinessCommercialTradeName { get; set; }

        public string IdentificationType { get; set; }

        public string IdentificationNumber { get; set; }

        public string Surname { get; set; }

        public string Name { get; set; }

        public string NationalidadNombrePais { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public bool CondominioFiscal { get; set; }

        public int ClientType { get; set; }

        public int Status { get; set; }

        public bool AppliesReport { get; set; }

        public ResponsibilityTypes ResponsibilityType { get; set; }

        public long? PersonId { get; set; }

        public int? PersonIdTenantId { get; set; }

        public string PersonType { get; set; }

        public string PersonNumeroDocumentoFiscal { get; set; }

        public string Codigo { get; set; }

        public string LegalIdentityName { get; set; }

        public string ComercialName { get; set; }

        public int? CompanyId { get; set; }

        public int? SucursalId { get; set; }

        public long? AssignedUserId { get; set; }

        public long? MainDomicilioId { get; set; }

        public bool? IsFromIntranet { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Maps onto Customer. The members added below are not declared on Customer; they travel with
    /// the edit alongside the customer data.
    /// </summary>
    [AutoMapTo(typeof(Customer))]
    public class CustomerEditInput : CustomerDto
    {
        public string ParentListCode { get; set; }

        public string ParentListValue { get; set; }

        public int EbankAltaTenantId { get; set; }

        public bool? NotSetPersonTaxDataFlag { get; set; }

        public string RTN { get; set; }

        public long? CustomerKycId { get; set; }
    }

    /// <summary>
    /// Has no mapping attribute, so every member is set by the code that builds it. It carries
    /// entity lists (DefinedDocument, Descriptive) directly rather than DTOs.
    /// </summary>
    public class CustomerDocumentDto
    {
        public long Id { get; set; }

        public long CustomerId { get; set; }

        /// <summary>
        /// The defined document id is required here but nullable in CustomerDocumentEditDto.
        /// </summary>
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
    /// Unlike CustomerDocumentDto, this is filled from a CustomerDocument by AutoMapper, and its
    /// defined document id is optional.
    /// </summary>
    [AutoMapFrom(typeof(CustomerDocument))]
    public class CustomerDocumentEditDto : EntityDto<long>
    {
        public long CustomerId { get; set; }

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

    /// <summary>
    /// Pairs an id with a whole CustomerDocument entity rather than a DTO. Nothing here requires
    /// the two ids to agree.
    /// </summary>
    public class CustomerDocumentEditInput
    {
        public long Id { get; set; }

        public CustomerDocument Document { get; set; }
    }

    /// <summary>
    /// Paging comes from PagedResultRequestDto (SkipCount, MaxResultCount). CustomerId is optional,
    /// while CustomerIdTenantId is not.
    /// </summary>
    public class CustomerDocumentListInput : PagedResultRequestDto
    {
        public long? CustomerId { get; set; }

        public int CustomerIdTenantId { get; set; }

        public int? CustomerIpTeanantId { get; set; }

        public int HostPortalSource { get; set; }

        public long? CalifiedTypeId { get; set; }
    }

    /// <summary>
    /// Paged like the document list. IsFromProject is an optional int rather than a flag.
    /// </summary>
    public class CustomerKycListInput : PagedResultRequestDto
    {
        public int PersonIdTenantId { get; set; }

        public int CustomerIdTenantId { get; set; }

        public long? CustomerId { get; set; }

        public bool? IsSupplier { get; set; }

        public int? IsFromProject { get; set; }
    }

    /// <summary>
    /// Read model of a CustomerKyc. CustomerId and SupplierId are both optional.
    /// </summary>
    [AutoMapFrom(typeof(CustomerKyc))]
    public class CustomerKycDto : EntityDto<long>
    {
        public int TenantId { get; set; }

        public long? CustomerId { get; set; }

        public long? SupplierId { get; set; }

        public int? RiskAssessmentProjectTenantId { get; set; }

        public DateTime CreationTime { get; set; }

        public DynFormData DynamicFormData { get; set; }
    }

    /// <summary>
    /// Composed by hand: the KYC record plus its comments, the customer and sucursal names and the
    /// form data, none of it mapped.
    /// </summary>
    public class CustomerKycResultDto
    {
        public CommentAndStatusCustomerKyc[] CommentList { get; set; }

        public CustomerKycDto CustomerKyc { get; set; }

        public long? SupplierId { get; set; }

        public DynFormData CustomerKycValueInDynamicForm { get; set; }

        public string CustomerName { get; set; }

        public string SucursalName { get; set; }
    }
}
