using System;
using System.Collections.Generic;
using System.Linq;

namespace Peltafen.Compliance.Errors
{
    /// <summary>
    /// One or more validation errors; the message is the error's own, or the errors gathered.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException()
        {
        }

        public ValidationException(string message) : base(message)
        {
            Errors.Add(new ValidationError(message));
        }

        public ValidationException(string message, string member) : base(message)
        {
            Errors.Add(new ValidationError(message, member));
        }

        public ValidationException(int statusCode, string message) : this(message)
        {
            StatusCode = statusCode;
        }

        public ValidationException(ValidationErrorCodes codes) : this(codes.Code)
        {
        }

        /// <summary>
        /// The HTTP status an endpoint answers with for this error.
        /// </summary>
        public int StatusCode { get; }

        public List<ValidationError> Errors { get; } = new List<ValidationError>();

        public List<ValidationError> ValidationErrors => Errors;

        public bool HasErrors => Errors.Count > 0;

        public override string Message => Errors.Count > 0 ? string.Join(Environment.NewLine, Errors.Select(e => e.Message)) : base.Message;

        public IEnumerable<ValidationError> GetValidationErrors()
        {
            return Errors;
        }
    }
}
