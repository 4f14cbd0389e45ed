/*
 * Exception that carries only a message and derives from ApplicationException.
 */
using System;

namespace ProtocolHelper.Exceptions
{
    public class InvalidDeviceResponseException : ApplicationException
    {
        public InvalidDeviceResponseException(string message)
            : base(message)
        {
        }
    }
}
