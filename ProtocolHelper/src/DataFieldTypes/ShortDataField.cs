/*
 * Unsigned 16-bit field, written and read high byte first when BigEndian is set and low byte first
 * otherwise. The offset moves by two.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class ShortDataField : DataFieldBase<ushort>
    {
        public ShortDataField(bool bigEndian)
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
                // The cast is required because << on a byte yields an int. For example, 0x12 and
                // 0x34 give 0x1234.
                Value = (ushort)(array[offset++] << 8);
                Value += array[offset++];
            }
            else
            {
                // In little-endian order the low byte comes first, so 0x34 followed by 0x12 also
                // gives 0x1234.
                Value = array[offset++];
                Value += (ushort)(array[offset++] << 8);
            }
        }
    }
}
