/*
 * Builds a block write by passing the long field's AsBytes output to the base.
 */
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    public class PresetLongRegisterQuery : ModbusRtuWriteBlockQuery
    {
        public PresetLongRegisterQuery(byte slaveAddress, ushort parameterAddress, LongDataField value) : base(slaveAddress, parameterAddress, value.AsBytes())
        {
        }
    }
}
