/*
 * Wraps a new Error that the caller fills in through the callback given to the constructor.
 */
using System;
using Peltafen.Compliance.Errors;

namespace Peltafen.Compliance.Controllers
{
    public class ErrorResponseDto
    {
        public ErrorResponseDto(Action<Error> configure)
        {
            Error = new Error();
            configure(Error);
        }

        public Error Error { get; }
    }
}
