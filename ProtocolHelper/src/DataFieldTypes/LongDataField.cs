using System.Collections.Generic;

namespace ProtocolHelper.DataFieldTypes
{
    /// <summary>
    /// Unsigned 32-bit field with the same byte-order patterns as FloatOrderField. Letter A is bits
    /// 24 to 31 and D is bits 0 to 7.
    /// </summary>
    public class LongDataField : DataFieldBase<uint>
    {
        private readonly Int32ByteOrder _order;

        public LongDataField(Int32ByteOrder order)
        {
            // BigEndian is informational here; the byte sequence comes only from _order.
            BigEndian = (order == Int32ByteOrder.ABCD || order == Int32ByteOrder.BADC);
            _order = order;
        }

        public override uint Length
        {
            get { return 4; }
        }

        private byte ByteFromValue(ByteOrder index)
        {
            // The letter value picks the shift, e.g. ByteOrder.C takes bits 8 to 15.
            return (byte)((Value >> (8 * (int)index)) & 0xFF);
        }

        private uint ValueFromIndex(ByteOrder index, byte[] array, ref uint offset)
        {
            // Reads one byte, advances offset and places the byte at the letter's bit position.
            return (uint)(array[offset++]) << (((int)index) * 8);
        }

        private IEnumerable<ByteOrder> GetByteOrder()
        {
            var bytes = new List<ByteOrder>();
            switch (_order)
            {
                case Int32ByteOrder.ABCD: //normal big endian
                    bytes.AddRange(new[] { ByteOrder.A, ByteOrder.B, ByteOrder.C, ByteOrder.D });
                    break;
                case Int32ByteOrder.DCBA: //normal little endian
                    bytes.AddRange(new[] { ByteOrder.D, ByteOrder.C, ByteOrder.B, ByteOrder.A });
                    break;
                case Int32ByteOrder.BADC: //little endian per 16-bit word
                    bytes.AddRange(new[] { ByteOrder.B, ByteOrder.A, ByteOrder.D, ByteOrder.C });
                    break;
                case Int32ByteOrder.CDAB: //big endian per 16-bit word
                    bytes.AddRange(new[] { ByteOrder.C, ByteOrder.D, ByteOrder.A, ByteOrder.B });
                    break;
            }
            return bytes;
        }

        public override void Pack(byte[] array, ref uint offset)
        {
            foreach (var index in GetByteOrder())
            {
                array[offset++] = ByteFromValue(index);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            // The result is accumulated with +=, so it must start from zero.
            Value = 0;
            foreach (var index in GetByteOrder())
            {
                Value +=  ValueFromIndex(index, array, ref offset);
            }
        }
    }
}
