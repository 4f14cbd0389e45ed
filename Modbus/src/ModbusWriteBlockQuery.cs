/*
 * Forwards an address pair or a register definition, plus a count, to the query base; only
 * subclasses can construct it.
 */
namespace Modbus
{
    public class ModbusWriteBlockQuery : ModbusRtuMessageQueryBase
    {
        protected ModbusWriteBlockQuery(byte address, ushort parameterAddress, ushort registerCount) : base(address, parameterAddress, registerCount)
        {
        }

        protected ModbusWriteBlockQuery(ModbusRegisterDefinition definition, ushort registerCount) : base(definition, registerCount)
        {
        }
    }
}
