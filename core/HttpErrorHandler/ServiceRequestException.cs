using System;

namespace Peltafen.Compliance.HttpErrorHandler
{
    /// <summary>
    /// Another service could not be reached.
    /// </summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
