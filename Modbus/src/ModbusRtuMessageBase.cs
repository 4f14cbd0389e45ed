using System;
using System.Collections.Generic;
using System.Linq;
using Modbus.Exceptions;
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// A Modbus RTU frame is [slave][function][payload][CRC-16, low byte first]. Queries pack their
    /// FieldList into such a frame; replies are checked against their query and unpacked into the
    /// FieldList.
    /// </summary>
    public abstract class ModbusRtuMessageBase
    {
        protected ModbusRtuMessageBase(List<IDataField> fieldList)
        {
            FieldList = fieldList;
        }

        protected ModbusRtuMessageBase(byte address, ushort parameterAddress)
            : this(new List<IDataField>())
        {
            SlaveAddress = address;
            ParameterAddress = parameterAddress;
        }

        public List<IDataField> FieldList { get; }

        public byte SlaveAddress { get; }

        public ushort ParameterAddress { get; }

        /// <summary>
        /// Null while the last reply was good, otherwise what was wrong with it.
        /// </summary>
        public string LastError { get; protected set; } = "No reply received";

        public bool IsValid()
        {
            return LastError == null;
        }

        /// <summary>
        /// Modbus CRC-16: polynomial 0xA001 (reflected 0x8005), initial value 0xFFFF.
        /// </summary>
        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Checks a reply against the query that asked for it and unpacks its payload into the
        /// fields. A read reply's payload follows its byte count; a write reply's payload follows
        /// the function code. A payload longer than the fields is fine. A bad reply sets LastError
        /// and leaves the fields as they were.
        /// </summary>
        public bool UnPack(byte[] reply, ModbusRtuMessageQueryBase query)
        {
            try
            {
                var payload = CheckReply(reply, query);
                if (FieldList.Sum(field => field.Length) > payload)
                    throw new MessageInvalidException(GetType().Name);

                uint offset = IsReadFunction(reply[1]) ? 3u : 2u;
                foreach (var field in FieldList)
                    field.UnPack(reply, ref offset);
                LastError = null;
            }
            catch (ApplicationException ex)
            {
                LastError = ex.Message;
            }
            return IsValid();
        }

        /// <summary>
        /// Returns the payload length of a well-formed reply, or throws for a short frame, a wrong
        /// CRC, a wrong slave or function, or an exception reply.
        /// </summary>
        private long CheckReply(byte[] reply, ModbusRtuMessageQueryBase query)
        {
            var name = GetType().Name;
            if (reply == null || reply.Length < 5)
                throw new MessageInvalidException(name);

            var crc = Crc16(reply, reply.Length - 2);
            if (reply[reply.Length - 2] != (byte)crc || reply[reply.Length - 1] != (byte)(crc >> 8))
                throw new MessageCrcInvalidException(name);

            if (reply[0] != query.SlaveAddress)
                throw new ApplicationException($"Reply from slave {reply[0]} to a query for slave {query.SlaveAddress}: {name}");

            if (reply[1] == (query.Function | 0x80))
            {
                string code;
                if (!ErrorCodes.ErrorLookup.TryGetValue(reply[2], out code))
                    code = reply[2].ToString();
                throw new ApplicationException($"Modbus exception {code} for function 0x{query.Function:X2}: {name}");
            }

            if (reply[1] != query.Function)
                throw new ApplicationException($"Reply for function 0x{reply[1]:X2} to a query for function 0x{query.Function:X2}: {name}");

            if (!IsReadFunction(reply[1]))
                return reply.Length - 4;
            if (reply.Length != reply[2] + 5)
                throw new MessageInvalidException(name);
            return reply[2];
        }

        /// <summary>
        /// Functions 1 to 4 read: their reply carries a byte count before the data.
        /// </summary>
        public static bool IsReadFunction(byte function)
        {
            return function >= 1 && function <= 4;
        }
    }
}
