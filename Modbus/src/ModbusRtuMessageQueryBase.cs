using System.Collections.Generic;
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// A query's FieldList is [slave, function, register address, register count], the address
    /// and count big-endian. The function is read holding registers (0x03) unless a subclass
    /// replaces it; subclasses may replace the count field or add fields after it.
    /// </summary>
    public class ModbusRtuMessageQueryBase : ModbusRtuMessageBase
    {
        public const byte ReadHoldingRegisters = 0x03;

        public ModbusRtuMessageQueryBase(byte address, ushort parameterAddress, ushort registerCount)
            : base(address, parameterAddress)
        {
            FieldList.AddRange(new List<IDataField>
            {
                new ByteDataField(address),
                new ByteDataField(ReadHoldingRegisters),
                new UInt16DataField(true) { Value = parameterAddress },
                new UInt16DataField(true) { Value = registerCount }
            });
        }

        public ModbusRtuMessageQueryBase(ModbusRegisterDefinition definition, ushort registerCount)
            : this(definition.SlaveAddress, definition.RegisterAddress, registerCount)
        {
        }

        /// <summary>
        /// The function code field.
        /// </summary>
        public IDataField Command => FieldList[1];

        public byte Function => ((DataFieldBase<byte>)Command).Value;

        /// <summary>
        /// The frame: every field packed in order, then the CRC low byte first.
        /// </summary>
        public byte[] AsBytes()
        {
            uint length = 2;
            foreach (var field in FieldList)
                length += field.Length;

            var frame = new byte[length];
            uint offset = 0;
            foreach (var field in FieldList)
                field.Pack(frame, ref offset);

            var crc = Crc16(frame, (int)offset);
            frame[offset++] = (byte)crc;
            frame[offset] = (byte)(crc >> 8);
            return frame;
        }
    }
}
