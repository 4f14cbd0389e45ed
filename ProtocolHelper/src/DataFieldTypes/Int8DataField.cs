/*
 * Single signed byte field, where BigEndian has no effect on the one byte written or read.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class Int8DataField : DataFieldBase<sbyte>
    {
        public Int8DataField(sbyte value)
        {
            Value = value;
        }

        public Int8DataField()
            : this(0)
        {
        }

        #region Public Properties

        public override uint Length
        {
            get { return 1; }
        }

        #endregion Public Properties

        #region Public Methods

        public override void Pack(byte[] array, ref uint offset)
        {
            // Reinterprets two's complement, so -1 is written as 0xFF.
            array[offset++] = (byte)Value;
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            // 0x80 reads back as -128.
            Value = (sbyte)array[offset++];
        }

        #endregion Public Methods
    }
}
