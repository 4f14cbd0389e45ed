/*
 * Packs a float as bytes b1, b0, b3, b2 of BitConverter's output, whatever BigEndian holds. On a
 * little-endian host 1.0f (00 00 80 3F) is written 00 00 3F 80: each 16-bit half is big-endian,
 * with the low half first.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class FloatDataField : DataFieldBase<float>
    {
        public FloatDataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        #region IDataField Members

        public override uint Length => 4;

        public override void Pack(Byte[] array, ref uint offset)
        {
            var b = BitConverter.GetBytes(Value);
            array[offset++] = b[1];
            array[offset++] = b[0];
            array[offset++] = b[3];
            array[offset++] = b[2];
        }

        /// <summary>
        /// Applies the same swap in reverse, so a packed value unpacks to itself.
        /// </summary>
        public override void UnPack(Byte[] array, ref uint offset)
        {
            var bytes = new Byte[4];
            bytes[1] = array[offset++];
            bytes[0] = array[offset++];
            bytes[3] = array[offset++];
            bytes[2] = array[offset++];
            Value = BitConverter.ToSingle(bytes, 0);
        }
        #endregion
    }
}
