/*
 * Base for fields holding one scalar Value. BigEndian defaults to false and is stored here for
 * subclasses to read.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public abstract class DataFieldBase<T> : IDataField
    {
        public T Value;

        #region IDataField Members

        public abstract uint Length { get; }

        public bool BigEndian { get; set; }

        public abstract void Pack(Byte[] array, ref uint offset);

        public abstract void UnPack(Byte[] array, ref uint offset);

        #endregion

        /// <summary>
        /// Packs into a new buffer of exactly Length bytes, starting at offset 0.
        /// </summary>
        public Byte[] AsBytes()
        {
            uint offset = 0;
            var array = new Byte[Length];

            Pack(array, ref offset);
            return array;
        }
    }
}
