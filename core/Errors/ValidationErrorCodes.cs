namespace Peltafen.Compliance.Errors
{
    /// <summary>
    /// A validation error known by its code.
    /// </summary>
    public class ValidationErrorCodes
    {
        public string Code { get; set; }
    }
}
