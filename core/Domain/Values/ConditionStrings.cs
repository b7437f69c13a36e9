namespace Peltafen.Compliance.Domain.Values
{
    /// <summary>
    /// SQL text of a rule's condition, kept as entered.
    /// </summary>
    public class UnvalidatedSQLString
    {
        public UnvalidatedSQLString(string sqlString)
        {
            SQLString = sqlString;
        }

        public string SQLString { get; set; }
    }

    /// <summary>
    /// XPath of a rule's condition, kept as entered.
    /// </summary>
    public class UnvalidatedXPathString
    {
        public UnvalidatedXPathString(string xPathString)
        {
            XPathString = xPathString;
        }

        public string XPathString { get; set; }
    }

    /// <summary>
    /// XPath of a rule's condition over the ERP's documents.
    /// </summary>
    public class AxaptaXPathString
    {
        public AxaptaXPathString(string xPathString)
        {
            XPathString = xPathString;
        }

        public string XPathString { get; set; }
    }
}
