using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarveVio.Proxy.DataFieldTypes;
using GarveVio.Proxy.Exceptions;
using GarveVio.Proxy.StorageClasses;
using ProtocolHelper.DataFieldTypes;
using Xunit;

namespace GarveVio.Proxy.Tests
{
    /// <summary>
    /// SupervisorMemoryProxy over dump files written into a temporary folder: the register image
    /// 50123_ram.bin (from 0x0E00) and the data files 50123_0.bin (arrays 0-2) and 50123_3.bin
    /// (arrays 3-4).
    /// </summary>
    public class MemoryProxyTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, deleted with everything in it by Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MemoryProxyTests-" + Guid.NewGuid());
        private readonly string _ram;
        private static readonly DateTime Start = new DateTime(2024, 3, 18, 1, 0, 0);

        public MemoryProxyTests()
        {
            Directory.CreateDirectory(_folder);
            // The serial number in the file name is what a proxy made without one goes by.
            _ram = Path.Combine(_folder, "50123_ram.bin");

            // Global block, metadata, then node records of 40 bytes from byte 250 (register 3709).
            var ram = new byte[250 + 4 * 40];
            Word(ram, 3597, 7);                 // channel
            Long(ram, 3599, 50123);             // serial number
            Word(ram, 3602, 15);                // scan rate, minutes
            // −300 is stored as 0xFED4.
            Word(ram, 3603, unchecked((ushort)-300)); // time zone offset, minutes
            // 1800 s reads back as a 30-minute deploy period.
            Word(ram, 3631, 1800);              // deploy period, s
            // 17950 hundredths read back as 179.5 s.
            Word(ram, 3632, 17950);             // deploy off time, 1/100 s
            Word(ram, 3633, 500);               // deploy on time, ms
            Word(ram, 3634, 29950);             // normal off time
            Word(ram, 3635, 1000);              // normal on time
            // Two nodes, an empty record, and a record after it that is not read.
            Node(ram, 0, 61001, 78, 3550);
            Node(ram, 1, 61002, 64, 3480);
            Node(ram, 3, 61009, 10, 3000);
            File.WriteAllBytes(_ram, ram);

            WriteArrays("50123_0.bin", 0, 3);
            WriteArrays("50123_3.bin", 3, 2);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static void Word(byte[] image, int register, ushort value)
        {
            // Two bytes per register from 0x0E00, high byte first: register 3597 lands at byte 26.
            var offset = (register - 0x0E00) * 2;
            image[offset] = (byte)(value >> 8);
            image[offset + 1] = (byte)value;
        }

        /// <summary>
        /// Low register first.
        /// </summary>
        private static void Long(byte[] image, int register, uint value)
        {
            // 50123 fits in 16 bits, so register + 1 holds 0.
            Word(image, register, (ushort)value);
            Word(image, register + 1, (ushort)(value >> 16));
        }

        private static void Node(byte[] image, int index, uint serial, ushort signal, ushort battery)
        {
            // Records are 20 registers apart: record 3 starts at register 3769.
            var register = 3709 + 20 * index;
            Word(image, register + 4, (ushort)(0xD000 | index));
            Long(image, register + 5, serial);
            var time = new CaltetixDateTimeField(Start.AddMinutes(index));
            // A byte offset; Pack writes the time from register + 7 and advances it.
            var offset = (uint)(register + 7 - 0x0E00) * 2;
            time.Pack(image, ref offset);
            Word(image, register + 11, battery);
            Word(image, register + 12, signal);
        }

        private void WriteArrays(string name, int first, int count)
        {
            // Arrays are packed back to back; AnArrayWithoutAValidTimeIsSkipped relies on each
            // taking 32 bytes.
            var bytes = Enumerable.Range(first, count).SelectMany(n => new PartialRawData
            {
                Index = (byte)n,
                Code = (byte)(0xD1 + n),
                SerialNumber = (uint)(61001 + n),
                SampleTime = Start.AddMinutes(15 * n)
            }.AsBytes()).ToArray();
            File.WriteAllBytes(Path.Combine(_folder, name), bytes);
        }

        [Fact]
        public void ReadsSettingsAndArraysAcrossBothDataFiles()
        {
            var proxy = new SupervisorMemoryProxy(_ram, 50123);

            Assert.True(proxy.Connect());
            Assert.Equal(50123u, proxy.SerialNumber);
            Assert.Equal(15u, proxy.ScanIntervalMinutes);
            Assert.Equal(7, proxy.GetChannelNumber());
            Assert.Equal(30, proxy.DeployPeriodMinutes);
            Assert.Equal(0.5, proxy.RadioDutyCycleDeploy.OnTimeSeconds);
            Assert.Equal(179.5, proxy.RadioDutyCycleDeploy.OffTimeSeconds);
            Assert.Equal(1.0, proxy.RadioDutyCycleNormal.OnTimeSeconds);
            Assert.Equal(299.5, proxy.RadioDutyCycleNormal.OffTimeSeconds);

            Assert.Equal(0u, proxy.FirstArrayNumberAvailable());
            Assert.Equal(4u, proxy.ArrayNumber());
            // Counts from array 0 run to the end of the second file: 5; from array 6 there are
            // none.
            Assert.Equal(5u, proxy.ArrayCountByNumber(0));
            Assert.Equal(2u, proxy.ArrayCountByNumber(3));
            Assert.Equal(0u, proxy.ArrayCountByNumber(6));

            // Arrays 1 to 4: two from the first file, two from the second; times in UTC.
            var datas = proxy.GetPartialRawDatas(10, 1);
            Assert.Equal(new uint[] { 61002, 61003, 61004, 61005 }, datas.Select(d => d.SerialNumber));
            Assert.Equal(new byte[] { 0xD2, 0xD3, 0xD4, 0xD5 }, datas.Select(d => d.Code));
            // Local time plus 300 minutes is UTC for an offset of −300.
            Assert.Equal(Start.AddMinutes(15 + 300), datas[0].SampleTime);
            Assert.Equal(DateTimeKind.Utc, datas[0].SampleTime.Kind);
            Assert.Equal("61002 D0 = 0, D1 = 0, D2 = 1, D3 = 1, D4 = 1, D5 = 1, D6 = 0, D7 = 0, D8 = 0, D9 = 0, ",
                DataCommon.ReportPacketTypeCounts(datas));
        }

        [Fact]
        public void AnArrayWithoutAValidTimeIsSkipped()
        {
            var ram = File.ReadAllBytes(_ram);
            Word(ram, 3603, 60); // an hour east of UTC
            File.WriteAllBytes(_ram, ram);
            var file = Path.Combine(_folder, "50123_0.bin");
            var bytes = File.ReadAllBytes(file);
            bytes[2 * 32 + 11] = 0; // month 0 in array 2
            File.WriteAllBytes(file, bytes);

            // Run with a 10 s limit so a read that never ends fails the test instead of hanging
            // it.
            var read = Task.Run(() => new SupervisorMemoryProxy(_ram).GetPartialRawDatas(10, 1));
            Assert.True(read.Wait(10000));
            // Only array 2 (61003) is dropped; the arrays on either side are still read.
            Assert.Equal(new uint[] { 61002, 61004, 61005 }, read.Result.Select(d => d.SerialNumber));
        }

        [Fact]
        public void AddressesAndArrayNumbersWrapToTheFirstArray()
        {
            var address = DataCommon.MaxAddress;
            new SupervisorMemoryProxy(_ram).ModifyAddress(ref address, 1);
            Assert.Equal(DataCommon.MinAddress, address);
            DataCommon.ModifyAddress(ref address, -1);
            Assert.Equal(DataCommon.MaxAddress, address);
            // Two steps from MaxAddress: one wraps to MinAddress, the next adds 16.
            DataCommon.IncrementAddress(ref address, 2);
            Assert.Equal(DataCommon.MinAddress + 16, address);
            // The last array number wraps to 0.
            var number = (uint)DataCommon.MaxDataPoints - 1;
            DataCommon.IncrementArrayNumber(ref number, 1);
            Assert.Equal(0u, number);
        }

        [Fact]
        public void FieldsUnpackWhatTheyPackAndTellTheirLength()
        {
            var bytes = new FloatField(false) { Value = -0.034f }.AsBytes();
            var field = new FloatField(false);
            uint offset = 0;
            field.UnPack(bytes, ref offset);
            Assert.Equal(-0.034f, field.Value);
            var data = new PartialRawData();
            // Length must equal the packed size.
            Assert.Equal((uint)data.AsBytes().Length, data.Length);
        }

        [Fact]
        public void NodeRecordsEndAtTheFirstZeroSerialNumber()
        {
            var proxy = new SupervisorMemoryProxy(_ram);

            var nodes = proxy.GetAllNodeInfos();
            // Record 2 is empty, so 61009 in record 3 is never reached.
            Assert.Equal(new uint[] { 61001, 61002 }, nodes.Select(n => n.SerialNumber));
            // Node times are not shifted by the zone offset the way array times are.
            Assert.Equal(Start.AddMinutes(1), nodes[1].Time);
            Assert.Equal(2, proxy.NumberOfDevices);

            var status = proxy.GetNetworkStatus();
            Assert.Equal(new ulong[] { 61001, 61002 }, status.Select(s => s.NodeID));
            Assert.Equal(64, status[1].SignalStrength);
            Assert.Equal(3480, status[1].BatteryVoltage);
        }

        [Fact]
        public void WrongSerialNumberThrowsAndMissingDumpDoesNotConnectOrRead()
        {
            Assert.Throws<ArgumentException>(() => new SupervisorMemoryProxy(_ram, 50124));
            var missing = new SupervisorMemoryProxy(Path.Combine(_folder, "50125_ram.bin"));
            // A missing dump does not connect, and reads then throw CommunicationFailedException.
            Assert.False(missing.Connect());
            Assert.Throws<CommunicationFailedException>(() => missing.ScanIntervalMinutes);
        }
    }
}
