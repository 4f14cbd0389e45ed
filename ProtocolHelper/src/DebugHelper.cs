/*
 * Formats bytes as hex text and back, and writes communication traces to the global application
 * log at NETCOMM level.
 */
using System;
using Agent.Core.Logging;

namespace ProtocolHelper
{
    public static class DebugHelper
    {
        /// <summary>
        /// Each byte becomes two uppercase hex digits followed by a space: ("TX", {0x01, 0xAB})
        /// gives "TX 01 AB ". A null message leaves just the leading space.
        /// </summary>
        public static string ByteArrayToHexString(string message, Byte[] data)
        {
            var sb = new System.Text.StringBuilder(message + " ");
            foreach (var b in data)
            {
                sb.AppendFormat("{0:X2} ", b);
            }
            return sb.ToString();
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            // Reads two characters per byte, in either case: "0A1b" gives {0x0A, 0x1B}. An odd
            // length makes the last Substring throw.
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }


        public static string ByteArrayToHexString(byte[] data)
        {
            return ByteArrayToHexString(null, data);
        }

        public static void LogCommData(string header, byte[] data, bool sending)
        {
            // The arrow marks direction: "->" for sent and "<-" for received.
            var outSym = sending ? "->" : "<-";
            ApplicationLog.UseGlobalLogger(new LogEntry(MessageLevel.NETCOMM, BlackCommFilter.Source,
                ByteArrayToHexString(header + " " + outSym, data)));
        }
        public static void LogCommMessage(string message)
        {
            ApplicationLog.UseGlobalLogger(new LogEntry(MessageLevel.NETCOMM, BlackCommFilter.Source,
                message));
        }
    }
}
