namespace Peltafen.Compliance.Errors
{
    /// <summary>
    /// A risk matrix that cannot be calculated as it is configured.
    /// </summary>
    public class CalculationException : PeltafenComplianceException
    {
        public CalculationException(string message) : base(message)
        {
        }
    }
}
