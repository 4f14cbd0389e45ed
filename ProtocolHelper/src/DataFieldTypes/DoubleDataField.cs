/*
 * Packs a double as its eight IEEE 754 bytes in the byte order chosen at construction. BigEndian
 * can still be changed afterwards and applies to the next Pack or UnPack.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class DoubleDataField : DataFieldBase<double>
    {
        public DoubleDataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        #region IDataField Members

        public override uint Length => 8;

        public override void Pack(Byte[] array, ref uint offset)
        {
            var b = BitConverter.GetBytes(Value);
            // BitConverter gives bytes in host order, so on a little-endian host reversing them
            // yields big-endian. For example, 1.0 packs as 3F F0 00 00 00 00 00 00 instead of 00
            // 00 00 00 00 00 F0 3F.
            if (BigEndian)
            {
                for (var i = 7; i >= 0; --i)
                    array[offset++] = b[i];
            }
            else
            {
                for (var i = 0; i <= 7; ++i)
                    array[offset++] = b[i];
            }
        }

        public override void UnPack(Byte[] array, ref uint offset)
        {
            var bytes = new Byte[8];

            if (BigEndian)
            {
                bytes[7] = array[offset++];
                bytes[6] = array[offset++];
                bytes[5] = array[offset++];
                bytes[4] = array[offset++];
                bytes[3] = array[offset++];
                bytes[2] = array[offset++];
                bytes[1] = array[offset++];
                bytes[0] = array[offset++];
            }
            else
            {
                bytes[0] = array[offset++];
                bytes[1] = array[offset++];
                bytes[2] = array[offset++];
                bytes[3] = array[offset++];
                bytes[4] = array[offset++];
                bytes[5] = array[offset++];
                bytes[6] = array[offset++];
                bytes[7] = array[offset++];
            }
            Value = BitConverter.ToDouble(bytes, 0);
        }

        #endregion
    }
}
