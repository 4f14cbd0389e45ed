/*
 * Base for fields whose value is an array. It leaves length, byte order and packing to subclasses,
 * and reading Value never yields null.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public abstract class ArrayDataFieldBase<T> : IDataField
    {
        private T[] _array;

        protected ArrayDataFieldBase()
        {
        }

        public T[] Value
        {
            get
            {
                // A null array, whether never set or set explicitly, is replaced on first read by
                // an empty array kept in the field.
                if (_array == null)
                {
                    _array = new T[0];
                }
                return _array;
            }
            set => _array = value;
        }

        #region IDataField Members

        public abstract uint Length { get; }

        public abstract bool BigEndian { get; set; }

        public abstract void Pack(Byte[] array, ref uint offset);

        public abstract void UnPack(Byte[] array, ref uint offset);

        #endregion
    }
}
