/*
 * Builds a Modbus RTU block-write query whose payload is the given time encoded as
 * CaltetixDateTimeField bytes.
 */
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Transport
{
    public class SetDateTimeQuery : ModbusRtuWriteBlockQuery
    {
        public SetDateTimeQuery(byte address, ushort parameterAddress, System.DateTime time)
            : base(address, parameterAddress, new CaltetixDateTimeField(time).AsBytes())
        {
        }
    }
}
