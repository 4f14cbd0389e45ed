using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// The registers of a reply as raw bytes, two a register.
    /// </summary>
    public class ModbusGenericReadBlockResponse : ModbusRtuMessageResponseBase
    {
        private readonly ByteArrayDataField _block;

        public ModbusGenericReadBlockResponse(ushort registerCount)
        {
            _block = new ByteArrayDataField(new byte[registerCount * 2]);
            FieldList.Add(_block);
        }

        public byte[] Bytes => _block.Value;

        public override double Value => Bytes.Length > 1 ? (Bytes[0] << 8) | Bytes[1] : 0;
    }
}
