/*
 * Unsigned 32-bit field written and read as four bytes, most significant first when BigEndian is
 * set and least significant first otherwise. The caller's offset advances by four either way.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class UInt32DataField : DataFieldBase<uint>
    {
        public UInt32DataField(bool bigEndian)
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
                // >> on a uint shifts in zeros, and & 0xFF picks one byte, so 0xDEADBEEF is
                // written as DE, AD, BE, EF.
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
                // The byte is cast to uint before the shift, so a leading byte of 0x80 or more
                // sets bit 31 of the unsigned value. The & 0xFF mask leaves a byte unchanged.
                Value = (uint)(array[offset++] & 0xFF) << 24;
                Value += (uint)(array[offset++] & 0xFF) << 16;
                Value += (uint)(array[offset++] & 0xFF) << 8;
                // The last byte needs no shift. The four parts occupy separate bit ranges, so the
                // additions never carry.
                Value += array[offset++];
            }
            else
            {
                // Bytes arrive lowest first, so EF, BE, AD, DE reads back as 0xDEADBEEF.
                Value = array[offset++];
                Value += (uint)(array[offset++] & 0xFF) << 8;
                Value += (uint)(array[offset++] & 0xFF) << 16;
                Value += (uint)(array[offset++] & 0xFF) << 24;
            }
        }
    }
}
