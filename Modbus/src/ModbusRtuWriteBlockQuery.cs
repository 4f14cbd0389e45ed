using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// Write multiple registers (function 0x10): the register count, a byte count, then the block,
    /// which fills the registers two bytes each.
    /// </summary>
    public class ModbusRtuWriteBlockQuery : ModbusWriteBlockQuery
    {
        public const byte WriteMultipleRegisters = 0x10;

        public ModbusRtuWriteBlockQuery(byte address, ushort parameterAddress, byte[] block)
            : base(address, parameterAddress, (ushort)(block.Length / 2))
        {
            FieldList[1] = new ByteDataField(WriteMultipleRegisters);
            FieldList.Add(new ByteDataField((byte)block.Length));
            FieldList.Add(new ByteArrayDataField(block));
        }
    }
}
