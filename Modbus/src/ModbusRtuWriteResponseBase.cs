/*
 * Base for write responses; its constructor hands zeros to the message base.
 */
namespace Modbus
{
    public abstract class ModbusRtuWriteResponseBase : ModbusRtuMessageBase
    {
        protected ModbusRtuWriteResponseBase() : base(0, 0) {}
    }
}
