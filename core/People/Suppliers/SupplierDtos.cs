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
    }

    public class SupplierBankAccountDto
    {
        public string BankName { get; set; }

        public string BranchName { get; set; }

        public string Currency { get; set; }

        public string AccountType { get; set; }

        public string Number { get; set; }
    }

    public class SupplierDocumentDto
    {
    }

    public class SupplierDueDilligenceProcessDto
    {
    }

    /// <summary>
    /// What the due diligence form of a supplier shows: the supplier, its process in course, the tenant's matrices
    /// and the tree of the due diligence steps.
    /// </summary>
    public class SupplierDueDilligenceFormDto
    {
        public Supplier Supplier { get; set; }

        public DueDilligenceProcess DueDilligenceProcess { get; set; }

        public MatrixConfiguration[] MatrixConfiguration { get; set; }

        public string TreeDataJson { get; set; }
    }
}
