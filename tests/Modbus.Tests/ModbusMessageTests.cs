/*
 * Checks Modbus RTU framing in three parts. Each query type must serialize to an exact frame
 * including its CRC. Replies must unpack into the expected response fields. Malformed replies must
 * fail with a readable LastError. Hex and Bytes convert between byte arrays and uppercase hex
 * strings so the expectations stay compact.
 */
using System;
using ProtocolHelper.DataFieldTypes;
using Xunit;

namespace Modbus.Tests
{
    /// <summary>
    /// Expected frames and CRCs are the standard Modbus examples or computed outside the project.
    /// </summary>
    public class ModbusMessageTests
    {
        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");

        private static byte[] Bytes(string hex)
        {
            // Two hex digits make each byte, so an odd trailing digit is dropped by the integer
            // division.
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Each frame reads slave, function, body and then two CRC bytes. For example, the first
        /// frame is slave 01, function 03, start 0000, count 000A and CRC C5CD. In the preset-long
        /// row, function 10 writes two registers with byte count 04, and CDAB order puts the low
        /// word 3344 before 1122.
        /// </summary>
        public static TheoryData<ModbusRtuMessageQueryBase, string> Queries => new TheoryData<ModbusRtuMessageQueryBase, string>
        {
            { new ReadHoldingRegistersQuery(1, 0, 10), "01030000000AC5CD" },
            { new ModbusRtuWriteSingleQuery(1, 0x0118, -2), "01060118FFFEC841" },
            {
                new PresetLongRegisterQuery(1, 0x0E20, new LongDataField(Int32ByteOrder.CDAB) { Value = 0x11223344 }),
                "01100E20000204334411227ECF"
            },
            { new ReadInputRegistersQuery(0x11, 8, 1), "110400080001B298" },
        };

        [Theory]
        [MemberData(nameof(Queries))]
        public void QueriesBuildExactFrames(ModbusRtuMessageQueryBase query, string frame)
        {
            Assert.Equal(frame, Hex(query.AsBytes()));
        }

        [Fact]
        public void ReadRepliesUnpackIntoFields()
        {
            // Six registers: the long low register first, then four more the fields do not take.
            var sixRegisters = Bytes("01030C3344112200050006000700082A33");
            // Six registers requested from 0x0E10 match the byte count 0C in the reply.
            var query = new ReadHoldingRegistersQuery(1, 0x0E10, 6);

            var longResponse = new ReadLongRegisterResponse(Int32ByteOrder.CDAB);
            Assert.True(longResponse.UnPack(sixRegisters, query), longResponse.LastError);
            Assert.Equal(0x11223344u, longResponse.Data.Value);

            // A block of 3 registers is taken: Bytes holds their six bytes, and Value is the first
            // register, 0x3344.
            var block = new ModbusGenericReadBlockResponse(3);
            Assert.True(block.UnPack(sixRegisters, query), block.LastError);
            Assert.Equal("334411220005", Hex(block.Bytes));
            Assert.Equal(0x3344, block.Value);

            var single = new ReadSingleRegisterResponse();
            // FFFE read as a signed 16-bit value is -2, and Value gives the same number.
            Assert.True(single.UnPack(Bytes("010302FFFE7834"), new ReadSingleRegisterQuery(1, 0x0118)), single.LastError);
            Assert.Equal(-2, single.ValueInt16);
            Assert.Equal(-2, single.Value);
        }

        [Fact]
        public void WriteEchoUnpacksAfterFunction()
        {
            var response = new PresetSingleRegisterResponse();
            // A single-write echo repeats address and value; Value holds the address 0x0118 that
            // follows the function code.
            Assert.True(response.UnPack(Bytes("01060118FFFEC841"), new ModbusRtuWriteSingleQuery(1, 0x0118, -2)), response.LastError);
            Assert.Equal(0x0118, response.Value);
        }

        /// <summary>
        /// The cases are an exception reply (function 83, code 02), a CRC with its last byte
        /// changed, a truncated frame, four data bytes for a one-register query, and a reply from
        /// slave 2 to a query for slave 1.
        /// </summary>
        [Theory]
        [InlineData("018302C0F1", "ILLEGAL_ADDRESS")]
        [InlineData("010302FFFE7835", "CRC")]
        [InlineData("0103", "incorrect number of bytes")]
        [InlineData("01030400019985", "incorrect number of bytes")]
        [InlineData("02030200013D84", "slave 2")]
        public void BadRepliesAreInvalidWithReadableError(string reply, string error)
        {
            var response = new ReadSingleRegisterResponse();
            Assert.False(response.UnPack(Bytes(reply), new ReadSingleRegisterQuery(1, 0x0118)));
            Assert.False(response.IsValid());
            Assert.Contains(error, response.LastError);
            // A failed unpack leaves the value at zero.
            Assert.Equal(0, response.ValueInt16);
        }
    }
}
