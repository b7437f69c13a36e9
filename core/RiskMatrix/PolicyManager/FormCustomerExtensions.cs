namespace Peltafen.Compliance.RiskMatrix.PolicyManager
{
    public static class FormCustomerExtensions
    {
        /// <summary>
        /// The parameter of a customer's age.
        /// </summary>
        public const string AgeKey = "age";
    }
}
