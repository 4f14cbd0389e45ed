using System;
using System.Collections.Generic;

namespace ProtocolHelper.DataFieldTypes
{
    /// <summary>
    /// Four-byte float field whose wire order is one of the Int32ByteOrder patterns. ByteOrder
    /// letters index the bytes returned by BitConverter, so A is the highest byte on a little-endian
    /// host.
    /// </summary>
    public class FloatOrderField : DataFieldBase<float>
    {
        private readonly Int32ByteOrder _order;
        private byte[] _rawBytes = new byte[4];

        public FloatOrderField(Int32ByteOrder order)
        {
            // BigEndian is only informational here; Pack and UnPack follow _order.
            BigEndian = (order == Int32ByteOrder.ABCD || order == Int32ByteOrder.BADC);
            _order = order;
        }

        public override uint Length
        {
            get { return 4; }
        }

        private byte ByteFromValue(ByteOrder index)
        {
            // Refreshes the byte buffer from Value on every call, so Pack always reflects the
            // current Value.
            _rawBytes = BitConverter.GetBytes(Value);
            return _rawBytes[(int)index];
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

        /// <summary>
        /// Writes the bytes in the sequence from GetByteOrder. An unlisted order value gives an
        /// empty sequence and nothing is written.
        /// </summary>
        public override void Pack(byte[] array, ref uint offset)
        {
            foreach (var i in GetByteOrder())
            {
                array[offset++] = ByteFromValue(i);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            foreach (var i in GetByteOrder())
            {
                // UnPack overwrites the shared buffer in place, so every position must be filled
                // before ToSingle reads it.
                _rawBytes[(int)i] = array[offset++];
            }
            Value = BitConverter.ToSingle(_rawBytes, 0);
        }
    }
}
