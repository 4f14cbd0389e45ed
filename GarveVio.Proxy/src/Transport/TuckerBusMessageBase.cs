/*
 * Builds a framed message: start byte 0x3C, a length byte, the command, a checksum, and end byte
 * 0x3E. AsBytes sizes the buffer from the field lengths, packs the fields in FieldList order, then
 * writes the checksum into the second-to-last byte.
 */
using System.Collections.Generic;
using System.Linq;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Transport
{
    internal class TuckerBusMessageBase
    {
        private readonly ByteDataField _sop = new ByteDataField(0x3C);
        private readonly ByteDataField _totalBytes = new ByteDataField();
        private readonly ByteDataField _command = new ByteDataField();
        private readonly ByteDataField _checkSum = new ByteDataField();
        private readonly ByteDataField _eop = new ByteDataField(0x3E);
        protected TuckerBusMessageBase(byte command)
        {
            _command.Value = command;
            FieldList = new List<IDataField>() { _sop, _totalBytes, _command, _checkSum, _eop };
        }

        /// <summary>
        /// The setter is protected, so derived types can replace the list. The checksum step still
        /// assumes the checksum and end marker are the last two entries.
        /// </summary>
        protected List<IDataField> FieldList { get; set; }

        protected uint MessageTotalLength => (uint)FieldList.Sum(field => field.Length);

        public byte[] AsBytes()
        {
            var result = new byte[MessageTotalLength];
            uint offset = 0;
            // The length excludes two bytes, so a 5-byte message records 3.
            _totalBytes.Value = (byte)(result.Length - 2);
            foreach (var field in FieldList)
            {
                field.Pack(result, ref offset);
            }
            return AddChecksum(result);
        }

        private static byte[] AddChecksum(byte[] message)
        {
            byte checkSum = 0;
            for (var i = 0; i < message.Length-2; i++)
            {
                checkSum += message[i];  // add all bytes except the checksum and <eop>
            }
            // The two's complement makes all bytes before the end marker, checksum included, sum
            // to 0 modulo 256. For example, a sum of 0xC5 gives a checksum of 0x3B.
            message[message.Length - 2] = (byte)(~checkSum + 1); // apply the two's complement
            return message;
        }
    }
}
