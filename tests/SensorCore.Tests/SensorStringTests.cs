/*
 * Drives SensorStringVM the way the reader's window does, against a ModbusSlave that serves
 * sensorstring.txt on a TCP port. Each test gets a new device, a temporary directory and a view
 * model whose model map lists four sensor models. Dispose disconnects, stops the device, restores
 * the static Reading unit flags and deletes the directory. Find validates an address pattern and
 * runs FindCommand until InitDone is raised, and ReadAll reads each selected sensor and then takes
 * the last row. The tests cover finding and typing sensors, pattern checks, empty finds, unit
 * conversion, recording rows by command and by timer, and saving rows as CSV.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AddressableStrings.SensorCore;
using ModbusDevice;
using TransportReadWrite.Models;
using Xunit;

namespace SensorCore.Tests
{
    /// <summary>
    /// The string view model against the device stand-in serving sensorstring.txt over TCP, as the
    /// reader's window drives it.
    /// </summary>
    public class SensorStringTests : IDisposable
    {
        /// <summary>
        /// Each model name maps to itself; a sensor whose model is missing from the map is not
        /// listed, as the empty-find test shows with address 4.
        /// </summary>
        private static readonly Dictionary<string, string> Models = new[] { "6150E", "8020-30", "3810A", "3810B" }.ToDictionary(m => m);

        private readonly ModbusSlave _device = new ModbusSlave("sensorstring.txt");
        /// <summary>
        /// Each test gets a fresh directory under the temp path, removed with its contents in
        /// Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly SensorStringVM _vm;

        public SensorStringTests()
        {
            _device.Start();
            Directory.CreateDirectory(_dir);
            _vm = NewVM(Models);
        }

        public void Dispose()
        {
            _vm.Disconnect();
            _device.Dispose();
            // FreqUnits and Celsius are static, so without this reset a test that changes them
            // would carry over into later tests.
            Reading.FreqUnits = true;
            Reading.Celsius = true;
            Directory.Delete(_dir, true);
        }

        private SensorStringVM NewVM(Dictionary<string, string> models)
        {
            // PortName takes host:port here, so the view model reaches the device over TCP.
            return new SensorStringVM(models) { PortName = "127.0.0.1:" + _device.Port };
        }

        /// <summary>
        /// The find button: waits for the InitDone notification.
        /// </summary>
        private static void Find(SensorStringVM vm, string pattern)
        {
            Assert.True(vm.CheckAddresses(pattern));
            // The handler is attached before Execute so that a notification raised right away is
            // not missed, and the wait is capped at 5 s.
            var done = new ManualResetEventSlim();
            PropertyChangedEventHandler seen = (s, e) => { if (e.PropertyName == "InitDone") done.Set(); };
            vm.PropertyChanged += seen;
            vm.FindCommand.Execute(null);
            Assert.True(done.Wait(5000));
            vm.PropertyChanged -= seen;
        }

        /// <summary>
        /// Every sensor selected and read once, then the last row taken, as a node page does.
        /// </summary>
        private void FindAndReadAll()
        {
            Find(_vm, "1-4");
            // Selecting ALL and calling AddressChanged makes SelectedSensors cover every found
            // sensor.
            _vm.SelectedAddress = "ALL";
            _vm.AddressChanged();
            ReadAll();
        }

        private void ReadAll()
        {
            foreach (var address in _vm.SelectedSensors)
                Assert.NotNull(_vm.ReadSensor(address));
            _vm.SetLastRow();
        }

        [Fact]
        public void FindsTheSensorsWithTheirTypes()
        {
            Find(_vm, "3");
            Assert.Equal(new[] { "3" }, _vm.ViewSensorList);
            // Executing FindCommand right after a find leaves InitDone false and the sensor list
            // empty at once, before any new notification.
            _vm.FindCommand.Execute(null);
            Assert.False(_vm.InitDone);
            Assert.Empty(_vm.ViewSensorList);

            Find(_vm, "1-4");
            Assert.True(_vm.InitDone);
            Assert.Equal(new[] { "6150E", "8020-30", "3810A", "3810B" }, _vm.Nodes.Select(n => n.NodeType));
            // ALL is added only when several sensors are found; the single-address find above
            // listed "3" alone.
            Assert.Equal(new[] { "1", "2", "3", "4", "ALL" }, _vm.ViewSensorList);
            // Address 3 has type index 2, which SetCurrentAddress returns, while ALL gives 0.
            Assert.Equal(2, _vm.SensorHash[3]);
            Assert.Equal("Mixed", _vm.StringType);
            Assert.Equal(2, _vm.SetCurrentAddress("3"));
            Assert.Equal(0, _vm.SetCurrentAddress("ALL"));
            Assert.Equal(1, _vm.NewSensorAddress);
        }

        [Fact]
        public void RejectsPatternsItCannotRead()
        {
            // Spaces are ignored, ranges expand, and the result comes out sorted with each address
            // once, so 2 appears a single time.
            Assert.True(_vm.CheckAddresses(" 1-4, 7,2"));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 7 }, _vm.AddressRange);
            // Empty text, reversed or multi-dash ranges, letters, 0, 248 and empty items are
            // refused, and a refused pattern leaves AddressRange as the last accepted one.
            foreach (var pattern in new[] { "", "4-1", "1-2-3", "x", "0", "248", "1,,2" })
                Assert.False(_vm.CheckAddresses(pattern), pattern);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 7 }, _vm.AddressRange);
        }

        [Fact]
        public void FindsNothingQuicklyWhereNothingAnswersOrTheModelIsUnknown()
        {
            // 4 answers with a model the hash lacks; 5 does not answer. As the window does, the
            // first empty find tries the next baud rate, while InitDone is still true.
            var vm = NewVM(new Dictionary<string, string> { { "6150E", "6150E" } });
            // Each InitDone notice records whether it was a completed find with nothing listed;
            // the first notice calls TryNextBaud, which leads to a second find.
            var finds = new List<bool>();
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "InitDone")
                    return;
                finds.Add(vm.InitDone && vm.ViewSensorList.Count == 0);
                if (finds.Count == 1)
                    vm.TryNextBaud();
            };
            var watch = Stopwatch.StartNew();
            Find(vm, "4-5");
            // Both finds together must stay under 2.5 s, so an absent sensor or one with an
            // unknown model cannot cost long waits.
            Assert.True(watch.ElapsedMilliseconds < 2500, watch.ElapsedMilliseconds.ToString());
            Assert.Equal(new[] { true, true }, finds);
            Assert.Equal(57600, vm.CurrentBaud);
            // No sensor was listed at address 4, so ReadSensor returns null for it.
            Assert.Null(vm.ReadSensor(4));
        }

        [Fact]
        public void ReadsEachSensorTypeInItsUnits()
        {
            Find(_vm, "1-4");
            var mems = (MemsReading)_vm.ReadSensor(1);
            Assert.Equal(new[] { 1.25, -0.5, 89.75, 22.25 }, new[] { mems.AAxis, mems.BAxis, mems.CAxis, mems.Degrees });
            // Reading sensor 1 must also leave register 0x0118 of slave 1 on the device at 1.
            Assert.Equal((ushort)1, _device.Register(1, 0x0118));

            var wire = (VibWireReading)_vm.ReadSensor(2);
            Assert.Equal(2500, wire.VwOut);
            // VwOut follows FreqUnits when it is evaluated, so the same reading gives 2500 in
            // frequency units and otherwise 6250, which is 2500² / 1000.
            Reading.FreqUnits = false;
            Assert.Equal(6250, wire.VwOut);
            Assert.Equal(21.5, wire.Degrees);

            var therm = (ThermReading)_vm.ReadSensor(3);
            Assert.Equal(10000, therm.Ohms);
            Assert.Equal(24.99, therm.Degrees, 2);

            var temp = (TempReading)_vm.ReadSensor(4);
            Assert.Equal(18.75, temp.Degrees);
            // IsCelsius also changes a reading already taken: 18.75 becomes 18.75 × 9/5 + 32 =
            // 65.75.
            _vm.IsCelsius = false;
            Assert.Equal(65.75, temp.Degrees);

            // Once the device stops, a read returns null instead of throwing.
            _device.Stop();
            Assert.Null(_vm.ReadSensor(4));
        }

        [Fact]
        public void RecordsManuallyAndOnTheStoreTimer()
        {
            _vm.TempFile = Path.Combine(_dir, "TempData.txt");
            var gate = new object();
            var storing = true;
            // Each DeltaQ notice adds the last row while storing is true, and the lock lets the
            // test switch storing off without racing a timer callback.
            _vm.PropertyChanged += (s, e) => { if (e.PropertyName == "DeltaQ") lock (gate) if (storing) _vm.AddLastRow(); };
            FindAndReadAll();

            _vm.RecIndex = 0;
            _vm.RecordBtnEnabled = true;
            Assert.True(_vm.RecordCommand.CanExecute(null));
            // With RecIndex 0 and the button enabled, one execution adds a single row holding one
            // reading per sensor.
            _vm.RecordCommand.Execute(null);
            Assert.Equal(1, _vm.Readings);
            Assert.Equal(4, _vm.ReadingRows[0].StringReadings.Count);

            _vm.RecIndex = 1;
            _vm.InitiateRecording();
            _vm.StartStoreTimer(20);
            // The 100 ms sleep shows the timer adds no row before new readings arrive; after
            // ReadAll, the rows must reach 3 within 3 s.
            Thread.Sleep(100);
            Assert.Equal(1, _vm.Readings);
            ReadAll();
            Assert.True(SpinWait.SpinUntil(() => _vm.Readings >= 3, 3000));
            lock (gate)
                storing = false;
            // Setting RecIndex to 2 ends recording, while LastInterval keeps the 20 given to the
            // timer.
            _vm.RecIndex = 2;
            Assert.False(_vm.Recording);
            Assert.Equal(20, _vm.LastInterval);

            var lines = File.ReadAllLines(_vm.TempFile);
            // The temp file holds a header plus one line per row, and the last line starts with
            // its row number.
            Assert.Equal(_vm.Readings + 1, lines.Length);
            Assert.StartsWith("Row,Date/Time,Axis A-1(deg)", lines[0]);
            Assert.StartsWith(_vm.Readings + ",", lines.Last());
        }

        [Fact]
        public void SavesTheRowsAsCsvAndClearsThem()
        {
            _vm.TempFile = Path.Combine(_dir, "TempData.txt");
            _vm.PropertyChanged += (s, e) => { if (e.PropertyName == "DeltaQ") _vm.AddLastRow(); };
            FindAndReadAll();
            _vm.RecordBtnEnabled = true;
            _vm.RecordCommand.Execute(null);
            // Two executions add two rows, so the CSV holds a header and two lines.
            _vm.RecordCommand.Execute(null);

            var csv = Path.Combine(_dir, "data.csv");
            _vm.SaveData(csv, true);
            var lines = File.ReadAllLines(csv);
            Assert.Equal(3, lines.Length);
            // There is one column per quantity in address order, each tagged with its sensor
            // address, and the first sensor contributes four.
            Assert.Equal("Row,Date/Time,Axis A-1(deg),Axis B-1(deg),Axis C-1(deg),Temperature-1(°C),Frequency-2,Temperature-2(°C),"
                + "Resistance-3,Temperature-3(°C),Temperature-4(°C)", lines[0]);
            var cells = lines[2].Split(',');
            Assert.Equal("2", cells[0]);
            Assert.Equal(_vm.ReadingRows[1].TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"), cells[1]);
            // Axes are written with four decimals, frequency with three, and resistance and
            // temperatures with two.
            Assert.Equal("1.2500,-0.5000,89.7500,22.25,2500.000,21.50,10000.00,24.99,18.75", string.Join(",", cells.Skip(2)));

            var saved = Path.Combine(_dir, "recovered.csv");
            // SaveTempData rebuilds the same CSV from the temp file.
            _vm.SaveTempData(_vm.TempFile, saved);
            Assert.Equal(lines, File.ReadAllLines(saved));

            _vm.ClearData();
            Assert.Equal(0, _vm.Readings);
            Assert.Empty(_vm.ReadingRows);
            // ClearData empties the rows but leaves the temp file on disk.
            Assert.True(File.Exists(_vm.TempFile));
        }
    }
}
