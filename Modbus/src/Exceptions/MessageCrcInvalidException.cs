/*
 * Signals a failed CRC check, appending the message name to the text.
 */
namespace Modbus.Exceptions {
    using System;

    public class MessageCrcInvalidException : ApplicationException {
        public MessageCrcInvalidException(string messageName)
            : base("The message CRC was invalid: " + messageName) {

        }
    }
}
