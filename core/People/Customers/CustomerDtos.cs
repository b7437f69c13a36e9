namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A customer as the KYC report shows it; identification types and numbers are lists joined by "||".
    /// </summary>
    public class CustomerDto
    {
        public long? Id { get; set; }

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

        public bool CondominioFiscal { get; set; }

        public int ClientType { get; set; }

        public int Status { get; set; }

        public bool AppliesReport { get; set; }

        public ResponsibilityTypes ResponsibilityType { get; set; }
    }

    public class CustomerDocumentDto
    {
    }
}
