using System;

namespace Peltafen.Compliance.Errors
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner one, joined for a log line.
        /// </summary>
        public static string ToLogString(this Exception exception)
        {
            var text = exception.Message;
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                text += " -> " + inner.Message;
            }

            return text;
        }
    }
}
