/*
 * Reuses a base query built for count 1, replacing two fields to make a single-value write.
 */
namespace Modbus
{
    using ProtocolHelper.DataFieldTypes;

    public class ModbusRtuWriteSingleQuery : ModbusRtuMessageQueryBase
    {
        public ModbusRtuWriteSingleQuery(byte address, ushort parameterAddress, short value)
            : base(address, parameterAddress, 1)
        {
            this.FieldList[1] = new ByteDataField(0x06);
            // The cast keeps the bits, so -1 becomes 0xFFFF.
            this.FieldList[3] = new ShortDataField(true) { Value = (ushort)value };
        }
    }
}
