namespace Peltafen.Compliance.Errors
{
    /// <summary>
    /// A configuration that cannot be used as it stands.
    /// </summary>
    public class ConfigurationException : PeltafenComplianceException
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
