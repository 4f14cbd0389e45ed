/*
 * Builds a read-input-registers query by taking the base query's field list and overwriting its
 * function field with 0x04.
 */
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// Read input registers (function 0x04).
    /// </summary>
    public class ModbusMultiParameterMessageBase : ModbusRtuMessageQueryBase
    {
        public const byte ReadInputRegisters = 0x04;

        public ModbusMultiParameterMessageBase(int slaveAddress, int parameterAddress, int parametersToRead)
            : base((byte)slaveAddress, (ushort)parameterAddress, (ushort)parametersToRead)
        {
            // Index 1 holds the function code, so replies are then checked against 0x04.
            FieldList[1] = new ByteDataField(ReadInputRegisters);
        }
    }
}
