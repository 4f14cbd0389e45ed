/*
 * Expects a generic Modbus read-block response, built with base argument 1.
 */
using Modbus;

namespace GarveVio.Proxy.Transport
{
    public class SetDateTimeResponse : ModbusGenericReadBlockResponse
    {
        public SetDateTimeResponse() : base(1)
        {
        }
    }
}
