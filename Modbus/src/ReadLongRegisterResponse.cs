using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// Two registers read as one unsigned 32-bit value in the given byte order.
    /// </summary>
    public class ReadLongRegisterResponse : ModbusRtuMessageResponseBase
    {
        public ReadLongRegisterResponse(Int32ByteOrder order)
        {
            Data = new LongDataField(order);
            FieldList.Add(Data);
        }

        public LongDataField Data { get; }
    }
}
