/*
 * Builds a float query, passing the base a fixed count of 2.
 */
namespace Modbus
{
    public class ModbusRtuFloatQuery : ModbusRtuMessageQueryBase
    {
        public ModbusRtuFloatQuery(byte address, ushort parameterAddress)
            : base(address, parameterAddress, 2)
        {
        }
    }
}
