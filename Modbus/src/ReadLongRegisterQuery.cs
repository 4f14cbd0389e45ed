/*
 * Queries a long value using a fixed count of 2, found by address pair or by a register
 * definition.
 */
namespace Modbus
{
    using ProtocolHelper.DataFieldTypes;

    public class ReadLongRegisterQuery : ModbusRtuMessageQueryBase
    {
        public ReadLongRegisterQuery(byte address, ushort parameterAddress)
            : base(address, parameterAddress, 2)
        {
        }

        public ReadLongRegisterQuery(ModbusRegisterDefinition definition)
            : base(definition, 2)
        {
        }
    }
}
