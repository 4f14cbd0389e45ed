/*
 * Signed 32-bit field written and read most significant byte first when BigEndian is set, least
 * significant first otherwise. Each method moves the caller's offset by four.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class Int32DataField : DataFieldBase<int>
    {
        public Int32DataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        public override uint Length
        {
            get { return 4; }
        }

        public override void Pack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // For an int, >> keeps the sign, and & 0xFF isolates one byte. For example, -1
                // writes four 0xFF bytes.
                array[offset++] = (byte)((Value >> 24) & 0xFF);
                array[offset++] = (byte)((Value >> 16) & 0xFF);
                array[offset++] = (byte)((Value >> 8) & 0xFF);
                array[offset++] = (byte)((Value >> 0) & 0xFF);
            }
            else
            {
                array[offset++] = (byte)((Value >> 0) & 0xFF);
                array[offset++] = (byte)((Value >> 8) & 0xFF);
                array[offset++] = (byte)((Value >> 16) & 0xFF);
                array[offset++] = (byte)((Value >> 24) & 0xFF);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // A leading byte of 0x80 or more lands in the sign bit, so 0xFF, 0xFF, 0xFF, 0xFE
                // reads back as -2.
                Value = array[offset++] << 24;
                Value += array[offset++] << 16;
                Value += array[offset++] << 8;
                Value += array[offset++];
            }
            else
            {
                // The four shifted bytes occupy separate bit ranges, so adding them assembles the
                // value without carries.
                Value = array[offset++];
                Value += array[offset++] << 8;
                Value += array[offset++] << 16;
                Value += array[offset++] << 24;
            }
        }
    }
}
