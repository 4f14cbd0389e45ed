/*
 * Round-trips each data field type through Pack and UnPack at a non-zero offset and compares the
 * wire bytes as hex. Plain numeric fields take a bool endianness flag, while the long and
 * float-order fields follow a four-letter Int32ByteOrder. The remaining tests cover fields with
 * their own layouts, truncation or value folding. RoundTrip is the shared path: it checks the
 * bytes written and that the offset advanced by Length both ways, then returns the decoded field
 * for value checks.
 */
using System;
using ProtocolHelper.DataFieldTypes;
using Xunit;

namespace ProtocolHelper.Tests
{
    public class DataFieldTests
    {
        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");

        /// <summary>
        /// Packs field at offset 1, checks the wire bytes and that offset moved by Length, then
        /// unpacks them into fresh and returns it.
        /// </summary>
        private static T RoundTrip<T>(IDataField field, T fresh, string wire) where T : IDataField
        {
            // One spare byte sits in front, so offset 1 shows the field writes where it is told,
            // and Substring(2) drops that byte's two hex digits.
            var bytes = new byte[field.Length + 1];
            uint offset = 1;
            field.Pack(bytes, ref offset);
            Assert.Equal(field.Length + 1, offset);
            Assert.Equal(wire, Hex(bytes).Substring(2));
            // Offset is reset before unpacking because Pack left it past the field.
            offset = 1;
            fresh.UnPack(bytes, ref offset);
            Assert.Equal(field.Length + 1, offset);
            return fresh;
        }

        /// <summary>
        /// The bool selects big-endian when true, so -2 as Int16 is FFFE that way and FEFF
        /// little-endian.
        /// </summary>
        public static TheoryData<IDataField, IDataField, string> PlainFields => new TheoryData<IDataField, IDataField, string>
        {
            { new Int8DataField(-1), new Int8DataField(), "FF" },
            { new ByteDataField(0xA5), new ByteDataField(), "A5" },
            { new Int16DataField(true) { Value = -2 }, new Int16DataField(true), "FFFE" },
            { new Int16DataField(false) { Value = -2 }, new Int16DataField(false), "FEFF" },
            { new ShortDataField(true) { Value = 0x8012 }, new ShortDataField(true), "8012" },
            { new ShortDataField(false) { Value = 0x8012 }, new ShortDataField(false), "1280" },
            { new UInt16DataField(true) { Value = 0x8012 }, new UInt16DataField(true), "8012" },
            { new UInt16DataField(false) { Value = 0x8012 }, new UInt16DataField(false), "1280" },
            { new Int32DataField(true) { Value = -2 }, new Int32DataField(true), "FFFFFFFE" },
            { new Int32DataField(false) { Value = -2 }, new Int32DataField(false), "FEFFFFFF" },
            { new UInt32DataField(true) { Value = 0x80123456 }, new UInt32DataField(true), "80123456" },
            { new UInt32DataField(false) { Value = 0x80123456 }, new UInt32DataField(false), "56341280" },
            { new Int64DataField(true) { Value = -2 }, new Int64DataField(true), "FFFFFFFFFFFFFFFE" },
            { new Int64DataField(false) { Value = -2 }, new Int64DataField(false), "FEFFFFFFFFFFFFFF" },
            { new UInt64DataField(true) { Value = 0x8011223344556677 }, new UInt64DataField(true), "8011223344556677" },
            { new UInt64DataField(false) { Value = 0x8011223344556677 }, new UInt64DataField(false), "7766554433221180" },
            { new DoubleDataField(true) { Value = 1.0 }, new DoubleDataField(true), "3FF0000000000000" },
            { new DoubleDataField(false) { Value = 1.0 }, new DoubleDataField(false), "000000000000F03F" },
            { new FloatDataField(true) { Value = 1.0f }, new FloatDataField(true), "00003F80" },
        };

        [Theory]
        [MemberData(nameof(PlainFields))]
        public void PlainFieldsPackAndUnpack(IDataField field, IDataField fresh, string wire)
        {
            RoundTrip(field, fresh, wire);
            // Value is read by reflection because IDataField exposes no typed value, and both
            // fields must hold equal values after the trip.
            var value = field.GetType().GetField("Value");
            Assert.Equal(value.GetValue(field), value.GetValue(fresh));
        }

        /// <summary>
        /// Letters name the wire order, A the most significant byte;
        /// 0x40490FDB is the bit pattern of (float)Math.PI.
        /// </summary>
        [Theory]
        [InlineData(Int32ByteOrder.ABCD, "40490FDB")]
        [InlineData(Int32ByteOrder.DCBA, "DB0F4940")]
        [InlineData(Int32ByteOrder.BADC, "4940DB0F")]
        // CDAB: low register first, each big-endian.
        [InlineData(Int32ByteOrder.CDAB, "0FDB4049")]
        public void Int32OrdersOfLongAndFloat(Int32ByteOrder order, string wire)
        {
            // The same bit pattern must give the same wire bytes whether it is written as an
            // integer or as a float, so both field types follow one order table.
            Assert.Equal(0x40490FDBu, RoundTrip(new LongDataField(order) { Value = 0x40490FDB }, new LongDataField(order), wire).Value);
            Assert.Equal((float)Math.PI, RoundTrip(new FloatOrderField(order) { Value = (float)Math.PI }, new FloatOrderField(order), wire).Value);
        }

        [Theory]
        [InlineData(true, "123456")]
        [InlineData(false, "563412")]
        public void UInt24KeepsLow24BitsInBothEndians(bool bigEndian, string wire)
        {
            // 0xAB123456 keeps only 0x123456; the top byte is dropped and three bytes are written.
            var field = new UInt24DataField(bigEndian) { Value = 0xAB123456 };
            Assert.Equal(0x123456u, RoundTrip(field, new UInt24DataField(bigEndian), wire).Value);
        }

        [Fact]
        public void ExtendedAddressSendsLeastSignificantWordFirst()
        {
            // The 64-bit value goes out as four 16-bit words, least significant first and each
            // big-endian: 7788, 5566, 3344, 1122.
            var fresh = RoundTrip(new ExtendedAddressField(0) { Value = 0x1122334455667788 }, new ExtendedAddressField(0), "7788556633441122");
            Assert.Equal(0x1122334455667788ul, fresh.Value);
        }

        [Fact]
        public void CaltetixDateTimeLayoutAndInvalidDate()
        {
            // Each component is one plain binary byte, so minute 32 gives 0x20 and hour 14 gives
            // 0x0E.
            var time = new DateTime(2023, 5, 17, 14, 32, 9);
            // minute, second, day, hour, year - 2000, month
            Assert.Equal(time, RoundTrip(new CaltetixDateTimeField(time), new CaltetixDateTimeField(), "2009110E1705").Value);

            var invalid = new CaltetixDateTimeField(time);
            uint offset = 0;
            // Month 13 cannot form a date, so UnPack sets Value to DateTime.MinValue instead of
            // keeping the earlier time.
            invalid.UnPack(new byte[] { 0, 0, 1, 0, 23, 13 }, ref offset);
            Assert.Equal(DateTime.MinValue, invalid.Value);
        }

        [Fact]
        public void BoolArrayLeastSignificantBitFirst()
        {
            // Flags pack eight per byte with bit 0 first: indices 0 and 2 give 0x05, and index 9
            // sets bit 1 of the second byte, 0x02.
            var flags = new[] { true, false, true, false, false, false, false, false, false, true };
            Assert.Equal(flags, RoundTrip(new BoolArrayDataField(flags), new BoolArrayDataField(new bool[10]), "0502").Value);
        }

        [Fact]
        public void ScanRateFoldsHoursIntoMinutes()
        {
            // 1 h 5 min 30 s packs as 65 minutes (0x41) and 30 seconds (0x1E) followed by two zero
            // bytes, and the hours come back as zero.
            var fresh = RoundTrip(new ScanRateSensorTypeField(new TimeSpan(1, 5, 30)), new ScanRateSensorTypeField(TimeSpan.Zero), "411E0000");
            Assert.Equal(65, fresh.Minutes);
            Assert.Equal(30, fresh.Seconds);
            Assert.Equal(0, fresh.Hours);
        }
    }
}
