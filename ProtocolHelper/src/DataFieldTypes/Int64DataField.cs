/*
 * Signed 64-bit field written and read as eight bytes, most significant first when BigEndian is
 * set and least significant first otherwise. The caller's offset moves by eight. Value is shifted
 * a byte at a time and masked on the way out, then rebuilt by adding shifted bytes on the way in.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class Int64DataField : DataFieldBase<long>
    {
        public Int64DataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        public override uint Length
        {
            get { return 8; }
        }

        public override void Pack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // >> on a long keeps the sign, and & 0xFF then takes a single byte, so -1 writes
                // eight 0xFF bytes.
                array[offset++] = (byte)((Value >> 56) & 0xFF);
                array[offset++] = (byte)((Value >> 48) & 0xFF);
                array[offset++] = (byte)((Value >> 40) & 0xFF);
                array[offset++] = (byte)((Value >> 32) & 0xFF);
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
                array[offset++] = (byte)((Value >> 32) & 0xFF);
                array[offset++] = (byte)((Value >> 40) & 0xFF);
                array[offset++] = (byte)((Value >> 48) & 0xFF);
                array[offset++] = (byte)((Value >> 56) & 0xFF);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // The cast to long must come before the shift. C# masks an int shift count to five
                // bits, so an int shifted by 56 would actually shift by 24.
                Value = (long)array[offset++] << 56;
                Value += (long)array[offset++] << 48;
                Value += (long)array[offset++] << 40;
                Value += (long)array[offset++] << 32;
                Value += (long)array[offset++] << 24;
                Value += (long)array[offset++] << 16;
                Value += (long)array[offset++] << 8;
                // The last byte needs no cast because it is added with no shift.
                Value += array[offset++];
            }
            else
            {
                // Bytes arrive lowest first. The casts on each later line keep shifts of 32 and
                // more from wrapping, as described for the big-endian branch.
                Value = array[offset++];
                Value += (long)array[offset++] << 8;
                Value += (long)array[offset++] << 16;
                Value += (long)array[offset++] << 24;
                Value += (long)array[offset++] << 32;
                Value += (long)array[offset++] << 40;
                Value += (long)array[offset++] << 48;
                // The final byte fills bits 56 to 63, so a byte of 0x80 or more makes the result
                // negative.
                Value += (long)array[offset++] << 56;
            }
        }
    }
}
