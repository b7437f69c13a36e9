namespace Peltafen.Compliance.People.Customers
{
    /// <summary>
    /// A KYC to keep (Kyc) and, with CreateDocument, its document (CustomerKycDocModel.Documento) to send to the
    /// document management server's directory DmsDocumentTypeDir.
    /// </summary>
    public class CustomerKycEditInput
    {
        public long? Id { get; set; }

        public int CustomerIdTenantId { get; set; }

        public CustomerKyc Kyc { get; set; }

        public bool CreateDocument { get; set; }

        public string DmsDocumentTypeDir { get; set; }

        public CustomerKycDocModel CustomerKycDocModel { get; set; }
    }
}
