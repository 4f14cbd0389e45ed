/*
 * Computes a 16-bit CRC bit by bit, most significant bit first, with polynomial 0x1021, start
 * value 0xFFFF, no reflection and no final XOR. The ranged overload copies the slice into a new
 * array and passes it to the whole-array overload.
 */
using System;

namespace ProtocolHelper.CRC
{
    /// <summary>
    /// Cyclic redundancy check routine
    /// </summary>
    public static class CrcCcitt16
    {
        public static ushort CalcCRC16(byte[] input, int startIndex, int count)
        {
            var subdata = new byte[count];
            // Buffer.BlockCopy throws if startIndex plus count runs past the end of input.
            Buffer.BlockCopy(input, startIndex, subdata, 0, count);

            return CalcCRC16(subdata);
        }

        /// <summary>
        /// Calculates a CRC16 on a given input array of bytes.
        /// </summary>
        public static ushort CalcCRC16(byte[] input)
        {
            // Empty input returns 0xFFFF unchanged.
            ushort crc = 0xffff;

            foreach (byte t in input)
            {
                // Each input byte is XORed into the high byte of the register, then shifted out
                // over eight steps.
                crc = (ushort)(crc ^ (ushort)(t << 8));
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000)>0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }
    }
}
