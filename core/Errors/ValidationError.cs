/*
 * One validation failure: a message and, optionally, the name of the member it concerns. Both are
 * fixed at construction.
 */
namespace Peltafen.Compliance.Errors
{
    public class ValidationError
    {
        public ValidationError(string message, string member = null)
        {
            Message = message;
            Member = member;
        }

        public string Message { get; }

        public string Member { get; }
    }
}
