/*
 * Carries the data for the customer KYC PDF. The builder reads Customer, the dynamic form view,
 * Comments and CorporateStructure.
 */
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.People.Structures;
using System.Collections.Generic;

namespace Peltafen.Compliance.People.Customers
{
    public class CustomerKycDocModel
    {
        public CustomerDto Customer { get; set; }
        public FormView CustomerDynamicFormView { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// The lists start empty, so enumerating them meets no null unless a caller assigns one.
        /// </summary>
        public List<CustomerDocumentDto> Documents { get; set; } = new List<CustomerDocumentDto>();
        public List<DomicilioDto> Domicilios { get; set; } = new List<DomicilioDto>();
        public List<CorporateStructureDto> CorporateStructure { get; set; } = new List<CorporateStructureDto>();
        public FileDto Documento { get; set; }
    }
}
