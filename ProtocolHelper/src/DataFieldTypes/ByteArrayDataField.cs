/*
 * Copies a byte array into and out of the buffer unchanged. Byte order does not apply, so
 * BigEndian always reads false and ignores writes.
 */
using System;
using System.Collections.Generic;

namespace ProtocolHelper.DataFieldTypes
{
    public class ByteArrayDataField : ArrayDataFieldBase<byte>
    {
        public ByteArrayDataField(byte[] array)
        {
            Value = array;
        }

        public ByteArrayDataField() : this(null)
        {
        }

        #region IDataField Members

        public override uint Length => (uint)Value.Length;

        public override bool BigEndian
        {
            get => false;
            set
            {
            }
        }

        public override void Pack(Byte[] array, ref uint offset)
        {
            Value.CopyTo(array, (int)offset);
            offset += (uint)Value.Length;
        }

        public override void UnPack(Byte[] array, ref uint offset)
        {
            // Reads exactly Value.Length bytes into the existing array, so Value must be allocated
            // to the expected size first. An empty Value consumes nothing.
            Buffer.BlockCopy(array, (int)offset, Value, 0, Value.Length);
            offset += (uint)Value.Length;
        }

        #endregion
    }
}
