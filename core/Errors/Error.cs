/*
 * Holds an error's message, its details and a list of validation messages, all settable and none
 * required.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Errors
{
    public class Error
    {
        public string Message { get; set; }

        public string Details { get; set; }

        public List<string> ValidationErrors { get; set; }
    }
}
