/*
 * Exceptions for one bad input record, carrying its message, and for a batch of such records
 * gathered in Errors; both derive from PeltafenComplianceException.
 */
using System.Collections.Generic;
using Peltafen.Compliance.Errors;

namespace Peltafen.Compliance.Data.Capture
{
    public class InputFileException : PeltafenComplianceException
    {
        public InputFileException(string message) : base(message)
        {
        }

        public long Line { get; }
    }

    public class TooManyValidationErrorsException : PeltafenComplianceException
    {
        public List<InputFileException> Errors { get; set; }
    }
}
