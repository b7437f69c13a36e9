/*
 * An exception type for this program that carries a settable Details text beside the usual message
 * and inner exception.
 */
using System;

namespace Peltafen.Compliance.Errors
{
    public class PeltafenComplianceException : Exception
    {
        public PeltafenComplianceException()
        {
        }

        public PeltafenComplianceException(string message) : base(message)
        {
        }

        public PeltafenComplianceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// No constructor sets this, so it stays null until a caller assigns it.
        /// </summary>
        public string Details { get; set; }
    }
}
