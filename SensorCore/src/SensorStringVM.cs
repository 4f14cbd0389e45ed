using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AddressableStrings.SensorCore.Models;
using AddressableStrings.Utils;
using ProtocolHelper.Serial;
using ProtocolHelper.TCP;
using TransportReadWrite;
using TransportReadWrite.Models;

namespace AddressableStrings.SensorCore
{
    /// <summary>
    /// The sensor string behind one port: finds its sensors, reads them, and records their
    /// readings into rows, a temp file and CSV files. Notifications may come from the find thread
    /// and the store timer, not only from the caller's thread.
    /// </summary>
    public class SensorStringVM : INotifyPropertyChanged
    {
        #region Private Members
        /// <summary>
        /// The shortest time to read one sensor: trigger, measure, read.
        /// </summary>
        private const int SensorReadmS = 500;

        private readonly Dictionary<string, string> _modelHash;
        private readonly object _portLock = new object();
        private readonly Dictionary<byte, Reading> _lastReadings = new Dictionary<byte, Reading>();
        private readonly RelayCommand _findCommand;
        private readonly RelayCommand _recordCommand;
        private SensorStringTransport _transport;
        private ReadingRow _lastRow;
        private string _tempHeads;
        private Timer _storeTimer;
        private bool _initDone;
        private string[] _comNames;
        private string _portName;
        private int _baudRateIdx;
        private List<byte> _addressRange = new List<byte>();
        private List<string> _viewSensorList;
        private string _selectedAddress;
        private byte _newSensorAddress;
        private SensorNode _currentNode;
        private string _findOrDiscon;
        private string _status;
        private int _recIndex;
        private bool _recordBtnEnabled;
        private string _sampleInterval = "5";
        private bool _recording;
        #endregion Private Members

        #region Constructors
        /// <summary>
        /// modelHash maps each model number a sensor may report to its node type (6150E, 8020-30,
        /// 3810A, 3810B); a sensor whose model number is not in it is left out.
        /// </summary>
        public SensorStringVM(Dictionary<string, string> modelHash)
        {
            _modelHash = modelHash;
            _findCommand = new RelayCommand(FindOrDisconnect, () => true);
            _recordCommand = new RelayCommand(RequestStore, () => RecordBtnEnabled);
            SetNodes(new List<SensorNode>());
        }
        #endregion Constructors

        public event PropertyChangedEventHandler PropertyChanged;

        #region Port
        public string[] ComNames
        {
            get { return _comNames; }
            set { _comNames = value; RaisePropertyChanged(nameof(ComNames)); }
        }

        /// <summary>
        /// A serial port, or host:port (a name with ':') for a string reached over TCP.
        /// </summary>
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; RaisePropertyChanged(nameof(PortName)); }
        }

        public int[] BaudRates { get; } = { 115200, 57600, 38400, 19200, 9600 };

        /// <summary>
        /// Raises BaudRateIdx on every set, even of the same value.
        /// </summary>
        public int BaudRateIdx
        {
            get { return _baudRateIdx; }
            set { _baudRateIdx = value; RaisePropertyChanged(nameof(BaudRateIdx)); }
        }

        public int CurrentBaud => BaudRates[BaudRateIdx];

        /// <summary>
        /// Moves to the next baud rate (after the last, the first) and finds the sensors again at
        /// it, on the caller's thread: the window calls it from its InitDone handler, which runs on
        /// the find's thread.
        /// </summary>
        public void TryNextBaud()
        {
            BaudRateIdx = (BaudRateIdx + 1) % BaudRates.Length;
            FindSensors();
        }
        #endregion Port

        #region Finding Sensors
        /// <summary>
        /// The text of the find/disconnect button.
        /// </summary>
        public string FindOrDiscon
        {
            get { return _findOrDiscon; }
            set { _findOrDiscon = value; RaisePropertyChanged(nameof(FindOrDiscon)); }
        }

        /// <summary>
        /// Disconnects while connected (InitDone); otherwise finds the sensors in AddressRange on a
        /// background thread, which raises InitDone when it is done.
        /// </summary>
        public ICommand FindCommand => _findCommand;

        /// <summary>
        /// True while sensors are connected. A find raises it when it is done; when it found none,
        /// the notification still sees true (so the window may try the next baud rate), and it is
        /// false afterwards.
        /// </summary>
        public bool InitDone => _initDone;

        /// <summary>
        /// The addresses a find asks, set by CheckAddresses.
        /// </summary>
        public List<byte> AddressRange
        {
            get { return _addressRange; }
            private set { _addressRange = value; RaisePropertyChanged(nameof(AddressRange)); }
        }

        /// <summary>
        /// The sensors found, in address search order.
        /// </summary>
        public List<SensorNode> Nodes { get; private set; }

        /// <summary>
        /// The addresses of Nodes.
        /// </summary>
        public List<byte> SensorList { get; private set; }

        /// <summary>
        /// Maps a sensor's address to its index in Nodes.
        /// </summary>
        public Dictionary<byte, int> SensorHash { get; private set; }

        /// <summary>
        /// The addresses of Nodes as text, then "ALL" when there are several.
        /// </summary>
        public List<string> ViewSensorList
        {
            get { return _viewSensorList; }
            private set { _viewSensorList = value; RaisePropertyChanged(nameof(ViewSensorList)); }
        }

        /// <summary>
        /// The node type every sensor found shares, or "Mixed" (names the saved files).
        /// </summary>
        public string StringType { get; private set; }

        /// <summary>
        /// Reads a list of addresses and ranges such as "1-4,7" (addresses 1 to 247) into
        /// AddressRange. Returns false, changing nothing, for a pattern it cannot read.
        /// </summary>
        public bool CheckAddresses(string pattern)
        {
            var addresses = new List<byte>();
            foreach (var part in (pattern ?? "").Split(','))
            {
                var ends = part.Split('-');
                int first, last;
                if (ends.Length > 2 || !int.TryParse(ends[0], out first) || !int.TryParse(ends[ends.Length - 1], out last)
                    || first < 1 || last > 247 || first > last)
                    return false;
                for (var address = first; address <= last; address++)
                    if (!addresses.Contains((byte)address))
                        addresses.Add((byte)address);
            }
            AddressRange = addresses;
            return true;
        }

        /// <summary>
        /// Closes the port and forgets the sensors; raises InitDone (false).
        /// </summary>
        public void Disconnect()
        {
            lock (_portLock)
                CloseTransport();
            SetNodes(new List<SensorNode>());
            Status = "Disconnected";
            _initDone = false;
            RaisePropertyChanged(nameof(InitDone));
        }

        /// <summary>
        /// Makes the sensor at address (text, as in ViewSensorList) the current one, or the first
        /// sensor for "ALL" or an address not found; sets NewSensorAddress and returns the index in
        /// Nodes.
        /// </summary>
        public int SetCurrentAddress(string address)
        {
            byte value;
            int index;
            if (!byte.TryParse(address, out value) || !SensorHash.TryGetValue(value, out index))
                index = 0;
            NewSensorAddress = Nodes[index].Address;
            return index;
        }

        /// <summary>
        /// The address chosen in the list: a sensor's address as text, or "ALL".
        /// </summary>
        public string SelectedAddress
        {
            get { return _selectedAddress; }
            set { _selectedAddress = value; RaisePropertyChanged(nameof(SelectedAddress)); }
        }

        /// <summary>
        /// The sensors read and recorded: every sensor for "ALL", else the one SelectedAddress names.
        /// </summary>
        public List<byte> SelectedSensors { get; private set; }

        /// <summary>
        /// Takes SelectedAddress into SelectedSensors and starts the rows afresh.
        /// </summary>
        public void AddressChanged()
        {
            byte address;
            if (SelectedAddress == "ALL")
                SelectedSensors = new List<byte>(SensorList);
            else if (byte.TryParse(SelectedAddress, out address) && SensorHash.ContainsKey(address))
                SelectedSensors = new List<byte> { address };
            else
                SelectedSensors = new List<byte>();
            lock (_lastReadings)
                _lastRow = null;
            RaisePropertyChanged(nameof(SelectedSensors));
            RaisePropertyChanged(nameof(MinReadInterval));
        }

        /// <summary>
        /// The sensor shown on its own (with "ALL", the one displayed).
        /// </summary>
        public byte NewSensorAddress
        {
            get { return _newSensorAddress; }
            set { _newSensorAddress = value; RaisePropertyChanged(nameof(NewSensorAddress)); }
        }

        /// <summary>
        /// The node (address, model number, type) of the sensor displayed; see UpdateDropMetaData.
        /// </summary>
        public SensorNode CurrentNode
        {
            get { return _currentNode; }
            private set { _currentNode = value; RaisePropertyChanged(nameof(CurrentNode)); }
        }

        /// <summary>
        /// Makes the sensor at address the one CurrentNode describes (null when not found).
        /// </summary>
        public void UpdateDropMetaData(byte address)
        {
            int index;
            CurrentNode = SensorHash.TryGetValue(address, out index) ? Nodes[index] : null;
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged(nameof(Status)); }
        }

        private void FindOrDisconnect()
        {
            if (InitDone)
                Disconnect();
            else
                Task.Run(() => FindSensors());
        }

        /// <summary>
        /// Asks each address in AddressRange for its model number and keeps the sensors whose model
        /// is in the model hash, then raises InitDone.
        /// </summary>
        private void FindSensors()
        {
            var nodes = new List<SensorNode>();
            Status = $"Searching {PortName}...";
            string failure = null;
            lock (_portLock)
            {
                CloseTransport();
                try
                {
                    _transport = OpenTransport();
                    foreach (var address in AddressRange)
                    {
                        var model = Exchange(() => _transport.ReadModelNumber(address));
                        string nodeType;
                        if (model != null && _modelHash.TryGetValue(model, out nodeType))
                            nodes.Add(new SensorNode(address, model, nodeType));
                    }
                }
                catch (Exception e) when (IsPortFailure(e))
                {
                    failure = $"Cannot open {PortName}: {e.Message}";
                }
                if (nodes.Count == 0)
                    CloseTransport();
            }
            Status = failure ?? (nodes.Count == 0 ? $"No sensors found on {PortName}" : $"{nodes.Count} sensors found");
            SetNodes(nodes);
            _initDone = true;
            RaisePropertyChanged(nameof(InitDone));
            if (SensorList.Count == 0)
                _initDone = false;
        }

        /// <summary>
        /// A name with ':' is host:port over TCP, as GarveVio's NodeProxyBase takes it; any other
        /// name is a serial port at CurrentBaud.
        /// </summary>
        private SensorStringTransport OpenTransport()
        {
            var name = PortName ?? "";
            if (name.Contains(":"))
            {
                var port = new TcpStreamPortManager(name.Split(':')[0], int.Parse(name.Split(':')[1]));
                port.SetReadTimeoutMilliseconds(SensorStringTransport.ReadTimeout);
                return new SensorStringTransport(port);
            }
            return new SensorStringTransport(new SerialPortManager(SensorStringTransport.Parameters(name, CurrentBaud)));
        }

        private void CloseTransport()
        {
            _transport?.Dispose();
            _transport = null;
        }

        private void SetNodes(List<SensorNode> nodes)
        {
            Nodes = nodes;
            SensorList = nodes.Select(node => node.Address).ToList();
            SensorHash = Enumerable.Range(0, nodes.Count).ToDictionary(i => nodes[i].Address);
            StringType = nodes.Select(node => node.NodeType).Distinct().Count() == 1 ? nodes[0].NodeType : "Mixed";
            SelectedSensors = new List<byte>();
            lock (_lastReadings)
            {
                _lastReadings.Clear();
                _lastRow = null;
            }
            var view = SensorList.Select(address => address.ToString()).ToList();
            if (view.Count > 1)
                view.Add("ALL");
            ViewSensorList = view;
        }
        #endregion Finding Sensors

        #region Reading
        /// <summary>
        /// Triggers a measurement (0x0118) on the sensor at address and reads its registers as its
        /// model lays them out; null when it is not a sensor found or does not answer.
        /// </summary>
        public Reading ReadSensor(int address)
        {
            var slave = (byte)address;
            Reading reading = null;
            lock (_portLock)
            {
                int index;
                if (_transport != null && SensorHash.TryGetValue(slave, out index))
                    reading = Exchange(() => Measure(slave, Nodes[index].NodeType));
            }
            lock (_lastReadings)
            {
                if (reading == null)
                    _lastReadings.Remove(slave);
                else
                    _lastReadings[slave] = reading;
            }
            return reading;
        }

        /// <summary>
        /// Shows temperatures in °C, or in °F when false (Reading.Celsius).
        /// </summary>
        public bool IsCelsius
        {
            get { return Reading.Celsius; }
            set { Reading.Celsius = value; RaisePropertyChanged(nameof(IsCelsius)); }
        }

        /// <summary>
        /// The shortest time in ms to read every selected sensor once.
        /// </summary>
        public int MinReadInterval => SensorReadmS * Math.Max(1, SelectedSensors.Count);

        /// <summary>
        /// Floats are two registers, low word first: 6150E axes A, B, C and °C from 0x0100;
        /// 8020-30 Hz and °C from 0x0100; 3810A ohms at 0x0102; 3810B °C at 0x0100.
        /// </summary>
        private Reading Measure(byte address, string nodeType)
        {
            if (!_transport.Trigger(address))
                return null;
            switch (nodeType)
            {
                case "6150E":
                    var axes = _transport.ReadFloats(address, 0x0100, 4);
                    return axes == null ? null : new MemsReading(address) { AAxis = axes[0], BAxis = axes[1], CAxis = axes[2], TempC = axes[3] };
                case "8020-30":
                    var wire = _transport.ReadFloats(address, 0x0100, 2);
                    return wire == null ? null : new VibWireReading(address) { Hz = wire[0], TempC = wire[1] };
                case "3810A":
                    var ohms = _transport.ReadFloats(address, 0x0102, 1);
                    return ohms == null ? null : new ThermReading(new SensorParameters()) { Address = address, Ohms = ohms[0] };
                default:
                    var temp = _transport.ReadFloats(address, 0x0100, 1);
                    return temp == null ? null : new TempReading(address) { TempC = temp[0] };
            }
        }

        /// <summary>
        /// Runs one exchange; null when the port fails or nothing answers.
        /// </summary>
        private static T Exchange<T>(Func<T> exchange) where T : class
        {
            try
            {
                return exchange();
            }
            catch (Exception e) when (IsPortFailure(e))
            {
                return null;
            }
        }

        private static bool IsPortFailure(Exception e)
        {
            return e is IOException || e is SocketException || e is TimeoutException || e is InvalidOperationException
                || e is UnauthorizedAccessException || e is ArgumentException || e is FormatException;
        }
        #endregion Reading

        #region Recording
        /// <summary>
        /// The recording mode: 0 manual (the record command), 1 timed (the store timer), 2 off.
        /// Leaving timed mode stops the store timer.
        /// </summary>
        public int RecIndex
        {
            get { return _recIndex; }
            set
            {
                _recIndex = value;
                if (value != 1)
                    StopStoreTimer();
                RaisePropertyChanged(nameof(RecIndex));
            }
        }

        public bool RecordBtnEnabled
        {
            get { return _recordBtnEnabled; }
            set { _recordBtnEnabled = value; RaisePropertyChanged(nameof(RecordBtnEnabled)); }
        }

        /// <summary>
        /// Records the last row (raises DeltaQ) while RecordBtnEnabled.
        /// </summary>
        public ICommand RecordCommand => _recordCommand;

        /// <summary>
        /// Tells the commands to ask CanExecute again.
        /// </summary>
        public void InvalidateRequery()
        {
            _findCommand.RaiseCanExecuteChanged();
            _recordCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The timed recording interval in seconds, as typed.
        /// </summary>
        public string SampleInterval
        {
            get { return _sampleInterval; }
            set { _sampleInterval = value; RaisePropertyChanged(nameof(SampleInterval)); }
        }

        /// <summary>
        /// Starts timed recording afresh: drops the last row, so the first row stored comes from a
        /// reading taken after this call.
        /// </summary>
        public void InitiateRecording()
        {
            lock (_lastReadings)
                _lastRow = null;
        }

        /// <summary>
        /// Every ms, raises DeltaQ when there is a last row to store; sets LastInterval and
        /// Recording.
        /// </summary>
        public void StartStoreTimer(int ms)
        {
            StopStoreTimer();
            LastInterval = ms;
            _storeTimer = new Timer(state => RequestStore(), null, ms, ms);
            Recording = true;
        }

        public void StopStoreTimer()
        {
            _storeTimer?.Dispose();
            _storeTimer = null;
            Recording = false;
        }

        /// <summary>
        /// The interval of the last StartStoreTimer, in ms.
        /// </summary>
        public int LastInterval { get; private set; }

        /// <summary>
        /// True while the store timer runs.
        /// </summary>
        public bool Recording
        {
            get { return _recording; }
            private set { _recording = value; RaisePropertyChanged(nameof(Recording)); }
        }

        /// <summary>
        /// Takes the latest reading of each selected sensor into the last row, the row the next
        /// store records. There is none until every selected sensor has answered.
        /// </summary>
        public void SetLastRow()
        {
            lock (_lastReadings)
            {
                _lastRow = null;
                var readings = new List<Reading>();
                foreach (var address in SelectedSensors)
                {
                    Reading reading;
                    if (!_lastReadings.TryGetValue(address, out reading))
                        return;
                    readings.Add(reading);
                }
                if (readings.Count > 0)
                    _lastRow = new ReadingRow(0, DateTime.Now, readings);
            }
        }

        /// <summary>
        /// Adds the last row to ReadingRows and a line for it to TempFile (after the column heads
        /// when the file is empty or the columns changed).
        /// </summary>
        public void AddLastRow()
        {
            ReadingRow last;
            lock (_lastReadings)
                last = _lastRow;
            if (last == null)
                return;
            var row = new ReadingRow(ReadingRows.Count + 1, last.TimeStamp, last.StringReadings);
            ReadingRows.Add(row);
            if (!string.IsNullOrEmpty(TempFile))
            {
                var lines = new List<string>();
                var heads = HeadLine(row);
                if (heads != _tempHeads || !File.Exists(TempFile) || new FileInfo(TempFile).Length == 0)
                    lines.Add(heads);
                lines.Add(CsvLine(row));
                File.AppendAllLines(TempFile, lines, Encoding.UTF8);
                _tempHeads = heads;
            }
            RaisePropertyChanged(nameof(Readings));
        }

        /// <summary>
        /// The rows recorded; each holds the readings of SelectedSensors in that order.
        /// </summary>
        public ObservableCollection<ReadingRow> ReadingRows { get; } = new ObservableCollection<ReadingRow>();

        /// <summary>
        /// The number of rows recorded.
        /// </summary>
        public int Readings => ReadingRows.Count;

        /// <summary>
        /// Raises DeltaQ: a row is ready for AddLastRow.
        /// </summary>
        private void RequestStore()
        {
            if (_lastRow != null)
                RaisePropertyChanged("DeltaQ");
        }
        #endregion Recording

        #region Files
        /// <summary>
        /// The folder of the temp files (created when asked for).
        /// </summary>
        public string DataPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AddressableStringReader");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public string FolderDelim => Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// The file each recorded row is added to, so a session that ends unexpectedly can be
        /// saved later (SaveTempData).
        /// </summary>
        public string TempFile { get; set; }

        /// <summary>
        /// Writes ReadingRows as CSV: Row, Date/Time, then each sensor's columns as the list view
        /// heads them. Rows are always grouped, one line with every sensor's columns (groupData).
        /// </summary>
        public void SaveData(string fileName, bool groupData)
        {
            var lines = ReadingRows.Select(CsvLine).ToList();
            if (ReadingRows.Count > 0)
                lines.Insert(0, HeadLine(ReadingRows[0]));
            File.WriteAllLines(fileName, lines, Encoding.UTF8);
            Status = $"{ReadingRows.Count} readings saved to {fileName}";
        }

        /// <summary>
        /// Saves a temp file's rows (already CSV, with their heads) as fileName.
        /// </summary>
        public void SaveTempData(string tempFile, string fileName)
        {
            File.Copy(tempFile, fileName, true);
            Status = $"Temporary data saved to {fileName}";
        }

        /// <summary>
        /// Forgets the recorded rows; the temp file stays.
        /// </summary>
        public void ClearData()
        {
            ReadingRows.Clear();
            RaisePropertyChanged(nameof(Readings));
            Status = "Data cleared";
        }

        public void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        private string HeadLine(ReadingRow row)
        {
            var units = IsCelsius ? "(°C)" : "(°F)";
            return string.Join(",", new[] { "Row", "Date/Time" }.Concat(row.StringReadings.SelectMany(reading => reading.Heads(units))));
        }

        private static string CsvLine(ReadingRow row)
        {
            var cells = new[] { row.Row.ToString(CultureInfo.InvariantCulture), row.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) };
            return string.Join(",", cells.Concat(row.StringReadings.SelectMany(reading => reading.Columns())));
        }
        #endregion Files

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
