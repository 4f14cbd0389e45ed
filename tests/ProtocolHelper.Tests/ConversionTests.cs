/*
 * Checks DebugHelper's hex text conversion both ways, and PrimitiveConversion's packing of
 * BitfieldLength-marked struct fields into one integer.
 */
using Xunit;

namespace ProtocolHelper.Tests
{
    public class ConversionTests
    {
        private struct Bits32
        {
            /// <summary>
            /// Low takes bits 0 to 2 and High takes bits 3 to 7; Unmarked has no attribute and
            /// stays out of the packed value.
            /// </summary>
            [BitfieldLength(3)] public uint Low;
            [BitfieldLength(5)] public uint High;
            public uint Unmarked;
        }

        private struct Bits16
        {
            [BitfieldLength(4)] public ushort Low;
            [BitfieldLength(12)] public ushort High;
        }

        [Fact]
        public void HexTextBothWays()
        {
            // The prefix is followed by a space, and each byte is written as two hex digits and a
            // space.
            Assert.Equal("Tx 0A FF ", DebugHelper.ByteArrayToHexString("Tx", new byte[] { 0x0A, 0xFF }));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, DebugHelper.HexStringToByteArray("0AFF"));
        }

        [Fact]
        public void MarkedFieldsPackFirstLowestAndMasked()
        {
            // 13 is cut to its 3 bits (5); the unmarked field is skipped: 5 | 2 << 3.
            Assert.Equal(21L, PrimitiveConversion.ToLong(new Bits32 { Low = 13, High = 2, Unmarked = 7 }));
            // 5 in the low 4 bits plus 0xABC shifted left by 4 gives 0xABC5.
            Assert.Equal((ushort)0xABC5, PrimitiveConversion.ToShort(new Bits16 { Low = 5, High = 0xABC }));
        }
    }
}
