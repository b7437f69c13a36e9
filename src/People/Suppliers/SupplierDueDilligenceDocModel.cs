/*
 * Carries the data for the supplier due-diligence PDF. The builder reads
 * DueDilligenceProcess.Description, Supplier, the dynamic form view, BankAccounts and
 * CorporateStructure.
 */
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.People.Structures;
using System.Collections.Generic;

namespace Peltafen.Compliance.People.Suppliers
{
    internal class SupplierDueDilligenceDocModel
    {
        /// <summary>
        /// Must be non-null, because the builder reads its Description without a check.
        /// </summary>
        public DueDilligenceProcessDto DueDilligenceProcess { get; set; }
        public SupplierDto Supplier { get; set; }
        public FormView SupplierDynamicFormView { get; set; }
        /// <summary>
        /// The lists start empty, so the builder can enumerate bank accounts and structure members
        /// unless a caller assigns null.
        /// </summary>
        public List<SupplierBankAccountDto> BankAccounts { get; set; } = new List<SupplierBankAccountDto>();
        public List<SupplierDocumentDto> Documents { get; set; } = new List<SupplierDocumentDto>();
        public List<DomicilioDto> Domicilios { get; set; } = new List<DomicilioDto>();
        public List<CorporateStructureDto> CorporateStructure { get; set; } = new List<CorporateStructureDto>();
        public List<SupplierDueDilligenceProcessDto> DueDilligenceProcesses { get; set; } = new List<SupplierDueDilligenceProcessDto>();
    }
}
