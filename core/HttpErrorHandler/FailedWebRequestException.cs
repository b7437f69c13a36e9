using System;

namespace Peltafen.Compliance.HttpErrorHandler
{
    /// <summary>
    /// A call to another service was answered with an error status.
    /// </summary>
    public class FailedWebRequestException : Exception
    {
        public FailedWebRequestException(int statusCode, string response)
            : base($"The request failed with status {statusCode}: {response}")
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }
}
