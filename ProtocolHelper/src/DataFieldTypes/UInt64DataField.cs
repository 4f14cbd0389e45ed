/*
 * Unsigned 64-bit field written and read as eight bytes, most significant first when BigEndian is
 * set and least significant first otherwise. The caller's offset moves by eight. Pack shifts Value
 * down a byte at a time and masks it. UnPack rebuilds Value by adding each byte shifted into its
 * own position, so the partial sums never overlap.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class UInt64DataField : DataFieldBase<ulong>
    {
        public UInt64DataField(bool bigEndian)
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
                // >> on a ulong shifts in zeros, so the first byte written is bits 56 to 63.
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
                // The cast to ulong must come before the shift. C# masks an int shift count to
                // five bits, so an uncast byte shifted by 56 would land at bit 24 instead.
                Value = (ulong)(array[offset++] & 0xFF) << 56;
                Value += (ulong)(array[offset++] & 0xFF) << 48;
                Value += (ulong)(array[offset++] & 0xFF) << 40;
                Value += (ulong)(array[offset++] & 0xFF) << 32;
                Value += (ulong)(array[offset++] & 0xFF) << 24;
                Value += (ulong)(array[offset++] & 0xFF) << 16;
                Value += (ulong)(array[offset++] & 0xFF) << 8;
                // The final byte needs no shift or cast.
                Value += array[offset++];
            }
            else
            {
                // Bytes arrive lowest first. Each later byte is cast before shifting so that
                // shifts of 32 and more reach the upper half.
                Value = array[offset++];
                Value += (ulong)(array[offset++] & 0xFF) << 8;
                Value += (ulong)(array[offset++] & 0xFF) << 16;
                Value += (ulong)(array[offset++] & 0xFF) << 24;
                Value += (ulong)(array[offset++] & 0xFF) << 32;
                Value += (ulong)(array[offset++] & 0xFF) << 40;
                Value += (ulong)(array[offset++] & 0xFF) << 48;
                // A last byte of 0xFF sets bits 56 to 63, which is how values above
                // 0x00FFFFFFFFFFFFFF are reached.
                Value += (ulong)(array[offset++] & 0xFF) << 56;
            }
        }
    }
}
