/*
 * Unsigned 16-bit field with the same two byte orders as ShortDataField. Pack and UnPack each move
 * the caller's offset by two.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class UInt16DataField : DataFieldBase<ushort>
    {
        public UInt16DataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        public override uint Length
        {
            get { return 2; }
        }

        public override void Pack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // >> on a ushort promotes it to int and shifts in zeros, and the byte cast keeps
                // the high byte.
                array[offset++] = (byte)(Value >> 8);
                array[offset++] = (byte)(Value & 0xFF);
            }
            else
            {
                array[offset++] = (byte)(Value & 0xFF);
                array[offset++] = (byte)(Value >> 8);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // Masking a byte with 0xFF leaves it unchanged. The shift yields an int, hence the
                // ushort cast.
                Value = (ushort)((array[offset++] & 0xFF) << 8);
                Value += array[offset++];
            }
            else
            {
                // 0xCD followed by 0xAB reads as 0xABCD.
                Value = array[offset++];
                Value += (ushort)((array[offset++] & 0xFF) << 8);
            }
        }
    }
}
