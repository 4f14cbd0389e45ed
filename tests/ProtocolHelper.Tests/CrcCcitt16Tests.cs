/*
 * Checks CrcCcitt16 on the ASCII check string "123456789", and checks that the offset-and-length
 * overload covers only those nine bytes inside padding.
 */
using System.Text;
using ProtocolHelper.CRC;
using Xunit;

namespace ProtocolHelper.Tests
{
    public class CrcCcitt16Tests
    {
        [Fact]
        public void KnownVectorAndSubRange()
        {
            var check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x29B1, CrcCcitt16.CalcCRC16(check));

            var padded = Encoding.ASCII.GetBytes("xx123456789yy");
            Assert.Equal(0x29B1, CrcCcitt16.CalcCRC16(padded, 2, 9));
        }
    }
}
