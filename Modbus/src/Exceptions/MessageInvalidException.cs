/*
 * Signals a wrong received byte count, appending the message name to the text.
 */
namespace Modbus.Exceptions {
    using System;

    public class MessageInvalidException : ApplicationException {
        public MessageInvalidException(string messageName)
            : base("An incorrect number of bytes received for message: " + messageName) {

        }
    }
}
