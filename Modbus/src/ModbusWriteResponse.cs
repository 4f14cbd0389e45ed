/*
 * Adds nothing to the abstract base except making it instantiable.
 */
namespace Modbus
{
    public class ModbusWriteResponse : ModbusRtuWriteResponseBase
    {
    }
}
