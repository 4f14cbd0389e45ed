using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarveVio.Proxy.StorageClasses;
using ModbusDevice;
using Xunit;

namespace GarveVio.Proxy.Tests
{
    /// <summary>
    /// GarveVioSupervisorProxy at "127.0.0.1:port" against the Modbus device stand-in serving the
    /// supervisor data (serial number 50123, three nodes, 40 arrays, three errors), a fresh device
    /// per test.
    /// </summary>
    public class LiveProxyTests : IDisposable
    {
        /// <summary>
        /// Every device loads this file or an edited copy of it.
        /// </summary>
        private static readonly string Supervisor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "supervisor.txt");
        /// <summary>
        /// xUnit makes a new instance per test, so each test writes its own file.
        /// </summary>
        private readonly string _edited = Path.Combine(Path.GetTempPath(), "LiveProxyTests-" + Guid.NewGuid() + ".txt");
        private ModbusSlave _slave;
        private GarveVioSupervisorProxy _proxy;

        public void Dispose()
        {
            // The proxy is disconnected before the device it talks to is disposed.
            _proxy?.Disconnect();
            _slave?.Dispose();
            File.Delete(_edited);
        }

        private string Address => "127.0.0.1:" + _slave.Port;

        private ushort? Register(uint address) => _slave.Register(1, address);

        private GarveVioSupervisorProxy Connect(string dataFile = null)
        {
            _slave = new ModbusSlave(dataFile ?? Supervisor);
            _slave.Start();
            // Kept in _proxy so Dispose disconnects it; 50123 must match the data's serial number
            // or the constructor throws.
            return _proxy = new GarveVioSupervisorProxy(Address, 50123);
        }

        /// <summary>
        /// The supervisor data without its node records (from 3709 up to '@ 600'), and with its first
        /// four arrays copied to arrays 4094-4097, across the flash page boundary at 0x50000, and its
        /// second to the last array, 1048575.
        /// </summary>
        private GarveVioSupervisorProxy ConnectEdited()
        {
            var lines = File.ReadAllLines(Supervisor).ToList();
            // Both "# 3709" and "@ 600" must be present with "@ 600" after it; otherwise the index
            // is -1 and RemoveRange throws.
            var records = lines.FindIndex(l => l.StartsWith("# 3709"));
            // The count stops short of "@ 600", so that line stays.
            lines.RemoveRange(records, lines.IndexOf("@ 600") - records);
            // Takes the four lines after "@ 0x40000" as the first four arrays, one array per line.
            var arrays = lines.SkipWhile(l => !l.StartsWith("@ 0x40000")).Skip(1).Take(4).ToList();
            // Placed so the four copies straddle the flash page boundary at 0x50000.
            lines.Add("@ 0x4FFE0");
            lines.AddRange(arrays);
            // The last array's address, holding a copy of the second array (61002).
            lines.Add("@ 0x103FFF0");
            lines.Add(arrays[1]);
            File.WriteAllLines(_edited, lines);
            return Connect(_edited);
        }

        [Fact]
        public void ConnectsOnlyWithTheSupervisorsSerialNumber()
        {
            Assert.Equal(50123u, Connect().SerialNumber);
            Assert.Equal("770", _proxy.Version);
            Assert.Equal(7, _proxy.GetChannelNumber());
            // The device answers, but a serial number of 50124 is still refused.
            Assert.Throws<ArgumentException>(() => new GarveVioSupervisorProxy(Address, 50124));
        }

        [Fact]
        public void ListsTheNodesAndTheSupervisor()
        {
            var progress = new List<double>();
            var status = Connect().GetNetworkStatus(progress.Add);

            // Progress is reported before each of the three nodes, so the last value is 2/3.
            Assert.Equal(new[] { 0, 1 / 3.0, 2 / 3.0 }, progress);
            // The supervisor comes after the nodes.
            Assert.Equal(new uint[] { 61001, 61002, 61003, 50123 }, status.Select(s => s.SerialNumber));
            Assert.True(status[3].IsNetworkSupervisor);
            Assert.Equal(3550, status[0].BatteryVoltage);
            Assert.Equal(78, status[0].SignalStrength);
            Assert.Equal(new DateTime(2024, 3, 18, 2, 30, 0), status[0].CollectionTime);
            Assert.Equal(ConfigInfo.FirmwareNodeType.AVW, status[0].ConfigInfo.GetFirmwareNodeType());

            var infos = _proxy.GetAllNodeInfos();
            Assert.Equal(new uint[] { 61001, 61002, 61003 }, infos.Select(i => i.SerialNumber));
            Assert.Equal(0x0013A20041B2C402ul, infos[1].RadioAddress);
            Assert.Equal(1789.25, infos[2].SensorReadingHz);
            Assert.Equal(20, infos[2].ArrayNumber);
        }

        [Fact]
        public void WithoutNodesTheStatusListsOnlyTheSupervisor()
        {
            // The whole line ending in the node count is replaced by "0".
            File.WriteAllLines(_edited, File.ReadAllLines(Supervisor).Select(l => l.EndsWith("# 3650 node count") ? "0" : l));
            // The first result is discarded; the assertion covers a second, repeated read.
            Connect(_edited).GetNetworkStatus();
            Assert.Equal(new uint[] { 50123 }, _proxy.GetNetworkStatus().Select(s => s.SerialNumber));
        }

        [Fact]
        public void NodeInfosFallBackToTheNewestStatusArray()
        {
            var infos = ConnectEdited().GetAllNodeInfos();

            // Arrays 39 down to 31 are not node-status packets (208); array 30 is 61001's.
            var info = Assert.Single(infos);
            Assert.Equal(61001u, info.SerialNumber);
            Assert.Equal(30, info.ArrayNumber);
            Assert.Equal(3550, info.BatteryVolts);
            Assert.Equal(2543.75, info.SensorReadingHz);
        }

        [Fact]
        public void ModeIsReadAndSetThroughTheCommandRegister()
        {
            Assert.Equal(OperationalMode.Normal, Connect().Mode);
            _proxy.Mode = OperationalMode.Deploy;
            Assert.Equal((ushort)0x2009, Register(3596));
            _proxy.Mode = OperationalMode.Normal;
            Assert.Equal((ushort)0x1008, Register(3596));
            // Unknown is refused, and the page register is left at 0 afterwards.
            Assert.Throws<ArgumentException>(() => _proxy.Mode = OperationalMode.Unknown);
            Assert.Equal((ushort)0, Register(ModbusSlave.PageRegister));
        }

        [Fact]
        public void DutyCyclesRoundTripAndOutOfRangeIsNotWritten()
        {
            Connect().RadioDutyCycleNormal = new NetworkDutyCycle(2, 120);
            Assert.Equal(2, _proxy.RadioDutyCycleNormal.OnTimeSeconds);
            Assert.Equal(120, _proxy.RadioDutyCycleNormal.OffTimeSeconds);
            // The on time is stored in milliseconds: 2 s is 2000.
            Assert.Equal((ushort)2000, Register(3635));
            // Off times past 655.35 s do not fit the register's hundredths of a second.
            _proxy.RadioDutyCycleNormal = new NetworkDutyCycle(2, 800);
            // The refused write leaves the previous 120 s in place.
            Assert.Equal(120, _proxy.RadioDutyCycleNormal.OffTimeSeconds);

            // None of these three pairs takes effect; both times still read as the data file set
            // them.
            _proxy.RadioDutyCycleDeploy = new NetworkDutyCycle(16, 100);
            _proxy.RadioDutyCycleDeploy = new NetworkDutyCycle(1, 0.5);
            _proxy.RadioDutyCycleDeploy = new NetworkDutyCycle(1, 700);
            Assert.Equal(0.5, _proxy.RadioDutyCycleDeploy.OnTimeSeconds);
            Assert.Equal(179.5, _proxy.RadioDutyCycleDeploy.OffTimeSeconds);
        }

        [Fact]
        public void DeployPeriodRoundTripsAndOutOfRangeThrows()
        {
            Connect().DeployPeriodMinutes = 60;
            Assert.Equal(60, _proxy.DeployPeriodMinutes);
            // Stored in seconds: 60 min is 3600.
            Assert.Equal((ushort)3600, Register(3631));
            // 4 and 721 both lie outside the accepted range and leave 60 in place.
            Assert.Throws<ArgumentOutOfRangeException>(() => _proxy.DeployPeriodMinutes = 4);
            Assert.Throws<ArgumentOutOfRangeException>(() => _proxy.DeployPeriodMinutes = 721);
            Assert.Equal(60, _proxy.DeployPeriodMinutes);
        }

        [Fact]
        public void ScanIntervalRoundTripsAndMustDivideADay()
        {
            Connect().ScanIntervalMinutes = 30;
            // A second proxy reads the value back from the device, not from the first proxy.
            Assert.Equal(30u, new GarveVioSupervisorProxy(Address, 50123).ScanIntervalMinutes);
            // Written to both 3622 and 3602; 7 does not divide 1440 minutes, and 0 is refused too.
            Assert.Equal((ushort)30, Register(3622));
            Assert.Throws<ArgumentOutOfRangeException>(() => _proxy.ScanIntervalMinutes = 7);
            Assert.Throws<ArgumentOutOfRangeException>(() => _proxy.ScanIntervalMinutes = 0);
            Assert.Equal((ushort)30, Register(3602));
        }

        [Fact]
        public void AirplaneModeTurnsOn()
        {
            Assert.False(Connect().AirplaneMode);
            _proxy.AirplaneMode = true;
            Assert.True(_proxy.AirplaneMode);
            // Airplane mode on reads back as 0xFFFF in register 3586.
            Assert.Equal((ushort)0xFFFF, Register(3586));
        }

        [Fact]
        public void NetworkTimeIsSetForAZoneAndReadAsUtc()
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            Connect().SetNetworkTime(zone.Id);

            // Minutes east of UTC, −300 or −240 depending on daylight saving, stored as two's
            // complement.
            var offset = (short)zone.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
            Assert.Equal(unchecked((ushort)offset), Register(3603));
            var time = new GarveVioSupervisorProxy(Address, 50123).GetNodeTimeUtc();
            Assert.Equal(DateTimeKind.Utc, time.Kind);
            // Five seconds allow for the time between setting and reading.
            Assert.InRange((time - DateTime.UtcNow).TotalSeconds, -5, 5);
        }

        [Fact]
        public void ArraysAreCountedAndReadFromFlash()
        {
            Assert.Equal(40u, Connect().ArrayNumber());
            Assert.Equal(40u, _proxy.ArrayCountByNumber(0));
            // Arrays from number 25: 40 − 25 = 15.
            Assert.Equal(15u, _proxy.ArrayCountByNumber(25));

            // 640 registers on page 4, in reads of 112; the page is set back to 0 afterwards.
            var datas = _proxy.GetPartialRawDatas(40, 0);
            Assert.Equal(40, datas.Count);
            // Codes cycle from 0xD0 to 0xD9 every ten arrays.
            Assert.Equal(Enumerable.Range(0, 40).Select(n => (byte)(0xD0 + n % 10)), datas.Select(d => d.Code));
            Assert.Equal(61003u, datas[38].SerialNumber);
            Assert.Equal(770, datas[9].Version);
            Assert.Equal(new DateTime(2024, 3, 18, 8, 15, 0, DateTimeKind.Utc), datas[39].SampleTime);
            Assert.Equal((ushort)0, Register(ModbusSlave.PageRegister));
        }

        [Fact]
        public void ArraysAreReadAcrossAFlashPageBoundaryAndTheEndOfFlash()
        {
            // The four copies from ConnectEdited, arrays 4094 to 4097.
            var datas = ConnectEdited().GetPartialRawDatas(4, 4094);
            Assert.Equal(new uint[] { 61001, 61002, 61003, 61001 }, datas.Select(d => d.SerialNumber));
            Assert.Equal(new byte[] { 0xD0, 0xD1, 0xD2, 0xD3 }, datas.Select(d => d.Code));
            Assert.Equal((ushort)0, Register(ModbusSlave.PageRegister));
            // The last array, then array 0.
            datas = _proxy.GetPartialRawDatas(2, 1048575);
            Assert.Equal(new uint[] { 61002, 61001 }, datas.Select(d => d.SerialNumber));
        }

        [Fact]
        public void ErrorsAreReadAndCleared()
        {
            var errors = Connect().GetErrors();
            // The supervisor's own error comes last.
            Assert.Equal(new uint[] { 61002, 61003, 50123 }, errors.Select(e => e.SerialNumber));
            Assert.Equal(new ushort[] { 0x0101, 0x0203, 0x0402 }, errors.Select(e => e.ErrorCode));
            Assert.Equal(-2, errors[1].NodeTemp);
            Assert.Equal(new DateTime(2024, 3, 18, 11, 58, 30), errors[2].Time);

            Assert.True(_proxy.ClearErrors());
            Assert.Equal(0, _proxy.ErrorCount);
            Assert.Empty(_proxy.GetErrors());
            // After clearing, register 0x0E21 reads 0.
            Assert.Equal((ushort)0, Register(0x0E21));
        }

        [Fact]
        public void DebugMessagesAreSwitchedInTheConfiguration()
        {
            Assert.False(Connect().EnableDebugMessages);
            _proxy.EnableDebugMessages = true;
            Assert.True(_proxy.EnableDebugMessages);
            // Only bit 0x40 changes: 0x2009 | 0x40 = 0x2049.
            Assert.Equal((ushort)0x2049, Register(3593));
            _proxy.EnableDebugMessages = false;
            Assert.False(_proxy.EnableDebugMessages);
            Assert.Equal((ushort)0x2009, Register(3593));
        }
    }
}
