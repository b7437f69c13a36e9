using System;

namespace Peltafen.Compliance.Errors
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }

        public ValidationException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The HTTP status an endpoint answers with for this error.
        /// </summary>
        public int StatusCode { get; }
    }
}
