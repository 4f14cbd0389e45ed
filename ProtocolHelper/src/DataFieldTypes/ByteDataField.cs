/*
 * Single-byte field: Pack and UnPack move one byte at offset and advance it by one, and the
 * parameterless constructor starts the value at 0.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class ByteDataField : DataFieldBase<Byte>
    {
        public ByteDataField(Byte value)
        {
            Value = value;
        }

        public ByteDataField() : this(0)
        {
        }

        #region IDataField Members

        public override uint Length => 1;

        public override void Pack(Byte[] array, ref uint offset)
        {
            array[offset++] = Value;
        }

        public override void UnPack(Byte[] array, ref uint offset)
        {
            Value = array[offset++];
        }

        #endregion
    }
}
