/*
 * An error reply with two parts: a short one holding the target and a message, and an inner one
 * holding the message, type, stack trace and exception of the failure.
 */
using System;

namespace Peltafen.Compliance
{
    public class ResultErrorDTO
    {
        public Error error { get; set; }

        public InnerError innererror { get; set; }

        public class Error
        {
            public string target { get; set; }

            public string message { get; set; }
        }

        public class InnerError
        {
            public string message { get; set; }

            public string type { get; set; }

            public string stacktrace { get; set; }

            public Exception internalexception { get; set; }
        }
    }
}
