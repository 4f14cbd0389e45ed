/*
 * Packs an array of bools as bits, eight per byte, with element 0 in the lowest bit of the first
 * byte. Unpacking fills an array that must already hold the expected count.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class BoolArrayDataField : ArrayDataFieldBase<bool>
    {
        public BoolArrayDataField(bool[] array)
        {
            Value = array;
        }

        public BoolArrayDataField() : this(null)
        {
        }

        #region IDataField Members

        /// <summary>
        /// Rounds up to whole bytes: 3 flags give (3+7)/8 = 1 byte, and 9 flags give 2.
        /// </summary>
        public override uint Length => (uint)(Value.Length + 7) / 8;

        public override bool BigEndian
        {
            get => false;
            set
            {
            }
        }

        public override void Pack(Byte[] array, ref uint offset)
        {
            var flags = Value;
            var start = offset;
            // The end offset is fixed before the loop, so offset advances exactly Length bytes.
            // {true,false,true} yields one byte 0x05, and unused high bits stay 0.
            for (var i = Length + offset; offset < i; offset++)
            {
                Byte b = 0;
                for (Byte j = 0; j < 8; j++)
                {
                    var index = (offset - start) * 8 + j;
                    if (index < flags.Length && flags[index]) b |= (Byte)(1 << j);
                }
                array[offset] = b;
            }
        }

        public override void UnPack(Byte[] array, ref uint offset)
        {
            // The byte count comes from the current Value, so Value must be sized to the flag
            // count before unpacking. An empty Value reads nothing, and padding bits beyond its
            // length are ignored.
            var length = Length;
            for (var i = 0; i < length; i++)
            {
                var b = array[offset++];
                Byte j;
                for (j = 0; j < 8; j++)
                {
                    var index = i * 8 + j;
                    if (index < Value.Length) Value[index] = ((b & (Byte)(1 << j)) > 0);
                }
            }
        }

        #endregion
    }
}
