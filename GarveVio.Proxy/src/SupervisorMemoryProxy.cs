/*
 * Serves the node and supervisor proxy interfaces from binary files on disk instead of a live
 * network. The constructor takes the serial number from the file name and collects the sibling
 * .bin files for that serial. The global and meta tables are read once from fixed offsets and
 * cached. The duty cycles and deploy period are re-read from fixed offsets on every get. Array
 * data is served by finding the file whose array range covers the requested number and unpacking
 * fixed-width arrays from it. Setters discard their values, and several members throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agent.Core.Logging;
using GarveVio.Proxy.Exceptions;
using GarveVio.Proxy.StorageClasses;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy
{
    public class SupervisorMemoryProxy : IGarveVioSupervisorProxy, INodeProxy
    {
        private GlobalInfo _globalTable;
        private MetaInfo _metaInfo;
        private readonly string _path;
        private List<FlashProxyFile> _files;

        public bool AirplaneMode { get; set; }
        public uint SerialNumber { get; private set; } 
        public string Version { get; }
        public List<NodeStatus> GetNodeList { get; }
        /// <summary>
        /// Reading this can throw CommunicationFailedException from GlobalData; assigned values are
        /// ignored.
        /// </summary>
        public uint ScanIntervalMinutes
        {
            get { return GlobalData.ScanRate; }
            set { }
        }

        private readonly object _syncLock = new object();

        public SupervisorMemoryProxy(string filePath)
        {
            // The serial number is parsed from the file name up to the first underscore, so
            // "1234_flash.bin" gives 1234, and uint.Parse throws if that part is not a number. It
            // must be set before RefreshDataFileList, which uses it to filter file names.
            _path = filePath.StartsWith("file:///") ? filePath.Replace("file:///", "") : filePath;
            SerialNumber = uint.Parse(Path.GetFileName(filePath).Split('_')[0]);
            RefreshDataFileList();
        }

        public SupervisorMemoryProxy(string filePath, uint serialNumber)
            : this (filePath)
        {
                // The chained constructor has already parsed the serial number and built the file
                // list, so a mismatch throws ArgumentException after that work is done.
                ThrowExceptionOnWrongSerialNumber(serialNumber);
        }

        private void ThrowExceptionOnWrongSerialNumber(uint serialNumber)
        {
            if (SerialNumber != serialNumber)
            {
                throw new ArgumentException("Wrong serial number, given " + serialNumber + 
                                            " but found " + SerialNumber);
            }
        }

        private void ThrowGenericNotConnectedException()
        {
            throw new InvalidOperationException("It is not possible to set or read parameters from this kind of network proxy." +
                "Please effect changes with the hardware connected to the network.");
        }

        private GlobalInfo GlobalData
        {
            get
            {
                try
                {
                    // Fields unpack in GlobalDataList order through one shared offset, starting at
                    // byte 0. The table is assigned only after every field succeeds, so a failure
                    // leaves _globalTable null and is wrapped in CommunicationFailedException; a
                    // partly filled table is never cached.
                    if (_globalTable == null)
                    {
                        var table = new GlobalInfo();
                        var dataBlock = DataCommon.ReadDataBlockFromFile(_path, 0, table.LengthBytes());
                        uint offset = 0;
                        foreach (IDataField field in table.GlobalDataList)
                        {
                            field.UnPack(dataBlock, ref offset);
                        }
                        _globalTable = table;
                    }
                }
                catch (Exception e)
                {
                    if (_globalTable == null)
                        throw new CommunicationFailedException($"Couldn't retrieve device data: {e}");
                }
                return _globalTable;
            }
        }

        private MetaInfo MetaData
        {
            get
            {
                try
                {
                        if (_metaInfo == null)
                    {
                        var meta = new MetaInfo();
                        // The meta table uses the same lazy, cache-once pattern as GlobalData, but
                        // starts at byte 48 of the file.
                        var dataBlock = DataCommon.ReadDataBlockFromFile(_path, 48, meta.LengthBytes());
                        uint offset = 0;
                        foreach (IDataField field in meta.MetaDataList)
                        {
                            field.UnPack(dataBlock, ref offset);
                        }
                        _metaInfo = meta;
                    }
                }
                catch (Exception e)
                {
                    if (_metaInfo == null)
                        throw new CommunicationFailedException($"Couldn't retrieve device data: {e}");
                }

                return _metaInfo;
            }
        }

        public short NumberOfDevices => (short) GetAllNodeInfos().Count;

        public OperationalMode Mode { get; set; }

        public NetworkDutyCycle RadioDutyCycleNormal
        {
            get
            {
                // The normal duty cycle is two big-endian 16-bit values at byte 100: the off time
                // in hundredths and the on time in thousandths of a second.
                var raw = DataCommon.ReadDataBlockFromFile(_path, 100, 4);
                var offTime = new UInt16DataField(true);
                var onTime = new UInt16DataField(true);
                uint index = 0;
                offTime.UnPack(raw, ref index);
                onTime.UnPack(raw, ref index);
                // Raw values are divided into seconds and passed as (on, off). For example, raw
                // off 250 and raw on 5 give on 0.005 s and off 2.5 s.
                return new NetworkDutyCycle(onTime.Value / 1000.0, offTime.Value / 100.0);
            }
            set { } // discard
        }

        public NetworkDutyCycle RadioDutyCycleDeploy
        {
            get
            {
                // The deploy duty cycle has the same four-byte layout as the normal one but sits
                // at byte 96. Like the normal one, it is re-read on every get.
                var raw = DataCommon.ReadDataBlockFromFile(_path, 96, 4);
                var offTime = new UInt16DataField(true);
                var onTime = new UInt16DataField(true);
                uint index = 0;
                offTime.UnPack(raw, ref index);
                onTime.UnPack(raw, ref index);
                return new NetworkDutyCycle(onTime.Value / 1000.0, offTime.Value / 100.0);
            }
            set { } // discard
        }

        /// <summary>
        /// Uses _files as last refreshed, without refreshing, and returns 0 when there are no
        /// files.
        /// </summary>
        public uint ArrayNumber()
        {
            uint maxArray = 0;
            foreach (var file in _files)
            {
                maxArray = Math.Max(file.EndArray, maxArray);
            }
            ApplicationLog.UseGlobalLogger(MessageLevel.Verbose, "SuperMemoryProxy", $"last written array = {maxArray} ");
            return maxArray;
        }

        /// <summary>
        /// Returns MaxDataPoints (1048576) when no file has been found.
        /// </summary>
        public uint FirstArrayNumberAvailable()
        {
            uint minArray = DataCommon.MaxDataPoints;
            foreach (var file in _files)
            {
                minArray = Math.Min(file.StartArray, minArray);
            }
            ApplicationLog.UseGlobalLogger(MessageLevel.Verbose, "SuperMemoryProxy", $"first array = {minArray} ");
            return minArray;
        }

        public bool ResetMemory()
        {
            throw new NotImplementedException();
        }

        public NodeStatus GetNodeStatus(ulong nodeID)
        {
            throw new NotImplementedException();
        }

        public ushort GetChannelNumber()
        {
            return GlobalData.Channel;
        }


        public ushort DeployPeriodMinutes
        {
            get
            {
                var raw = DataCommon.ReadDataBlockFromFile(_path, 94, 2);
                var result = new UInt16DataField(true);
                uint index = 0;
                result.UnPack(raw, ref index);
                // The stored two-byte value is divided by 60 in integer arithmetic, so 3599 gives
                // 59 minutes.
                return (ushort) (result.Value/60);
            }
            set {} // discard
        }

        public uint ArrayCountByAddress(uint startAddress)
        {
            throw new NotImplementedException();
        }

        public uint ArrayCountByNumber(uint startArray)
        {
            var lastAvailable = ArrayNumber();
            // None are needed when startArray is past the last array.
            var neededFromFirstAvailable = startArray > lastAvailable ? 0 : lastAvailable - startArray + 1;
            // With files covering arrays 100..499, a start of 300 needs 200 arrays and 400 are
            // available, so the result is 200. A start of 50 needs 450 but is capped at 400. A
            // start of 600 gives 0.
            return Math.Min(lastAvailable - FirstArrayNumberAvailable() + 1, neededFromFirstAvailable);
        }

        public uint ArrayCountByDate(DateTime startDate)
        {
            throw new NotImplementedException("Invalid method for this proxy type");
        }

        /// <summary>
        /// Returns the host's current UTC clock, not a value read from the file.
        /// </summary>
        public DateTime GetNodeTimeUtc()
        {
            // the memory does not have UTC in it, only local time, so we cannot return it here at all
            return DateTime.UtcNow;
        }

        public void SetNetworkTime(string timezoneId)
        {
            // the memory does not have UTC in it, only local time, so we cannot return it here at all
        }

        public List<NodeStatus> GetNetworkStatus()
        {
            // GetAllNodeInfos locks the same object; a Monitor lock can be re-entered by the
            // thread that holds it, so the nested lock does not block.
            lock (_syncLock)
            {
                var result = new List<NodeStatus>();

                foreach (var node in GetAllNodeInfos())
                {
                    if (node.SerialNumber == 0) continue;
                    // The signal strength is cast to byte, so only its low eight bits are kept.
                    var status = new NodeStatus
                    {
                        NodeID = node.SerialNumber,
                        SerialNumber = node.SerialNumber,
                        SignalStrength = (byte) node.SignalStrength,
                        BatteryVoltage = node.BatteryVolts,
                        Temperature = node.NodeTemp,
                        CollectionTime = node.Time
                    };
                    result.Add(status);
                }
                return result;
            }
        }

        public List<NodeStatus> GetNetworkStatus(Action<double> func)
        {
            throw new NotImplementedException();
        }

        public List<NodeInfo> GetAllNodeInfos()
        {
            lock (_syncLock)
            {
                // WARNING - this reads from the global memory, not a node that is measuring on the network
                // this should only be used when the memory is sequestered from the channel and it's doing
                // a FLASH dump, a sort of forensic recovery of the data on a drive.
                var raw = DataCommon.ReadDataBlockFromFile(_path, 250, (uint) (16*250));
                var result = new List<NodeInfo>();

                bool stop = false;
                uint index = 0;

                // this node info block just keeps going to the end of the file, even if the node
                // doesn't really exist.  We can detect the end by checking the serial of a node
                // and bailing when it's 0.
                do
                {
                    // Each NodeInfo unpacks its fields in order through the shared index. The loop
                    // ends at the first node whose serial is 0, or at any exception, such as the
                    // buffer running out.
                    try
                    {
                        var node = new NodeInfo();
                        foreach (var field in node.NodeDataList)
                        {
                            field.UnPack(raw, ref index);
                        }

                        if (node.SerialNumber == 0)
                        {
                            // this IS the end of the data, abort now.
                            stop = true;
                        }
                        else
                        {
                            result.Add(node);
                        }
                    }
                    catch
                    {
                        // end of data ,just go home
                        stop = true;
                    }
                } while (!stop);

                // This replaces the serial number taken from the file name with the first node's
                // serial, and later file-list refreshes filter on that new value.
                if (result.Count > 0)
                    SerialNumber = result[0].SerialNumber;

                return result;
            }
        }

        /// <summary>
        /// Rebuilds the list of flash data files that belong to this serial number
        /// </summary>
        private void RefreshDataFileList()
        {
            var prefixDirectory = Path.GetDirectoryName(_path);
            _files = new List<FlashProxyFile>();

            // GetDirectoryName can return null, for example for a root path; the list is then left
            // empty.
            if (prefixDirectory != null)
            {
                var info = new DirectoryInfo(prefixDirectory);
                foreach (var file in info.GetFiles($"{SerialNumber}*.bin"))
                {
                    // The pattern "{SerialNumber}*.bin" is only a first filter. Names containing
                    // "ram" are dropped, and the EndsWith check drops the longer extensions that a
                    // three-letter extension pattern can also match.
                    if (file.Name.Contains("ram")) continue;
                    if (!file.Name.EndsWith(".bin")) continue;
                    // The prefix must parse to exactly this serial. Serial 12 also matches
                    // "123_a.bin", but that name parses to 123 and is skipped.
                    if (!uint.TryParse(file.Name.Replace(".bin", "").Split('_')[0], out var serial) || SerialNumber != serial) continue;
                    _files.Add(new FlashProxyFile(file));
                }
            }
        }

        private uint CountTotalArraysAvailable()
        {
            uint total = 0;
            RefreshDataFileList();
            foreach (var info in _files)
            {
                // The file list is refreshed first, so the total reflects the files on disk now.
                total += info.ArrayCount();
            }
            return total;
        }

        private FlashProxyFile FindFileContainingDesiredDataArray(uint startArrayNumber)
        {
            RefreshDataFileList();
            foreach (var file in _files)
            {
                // Array ranges are inclusive at both ends, and the first matching file in
                // directory order wins.
                if (startArrayNumber >= file.StartArray && startArrayNumber <= file.EndArray) return file;
            }
            return null;
        }

        /// <summary>
        /// Get derived data from the FLASH based data chunks as Raw Data by start point and count.
        /// </summary>
        /// <param name="arrayCount">Number of array items needed</param>
        /// <param name="startArrayNumber">0 based current start number, or array number</param>
        /// <returns></returns>
        public List<PartialRawData> GetPartialRawDatas(uint arrayCount, uint startArrayNumber)
        {
            var result = new List<PartialRawData>();

            do
            {
                var desiredFile = FindFileContainingDesiredDataArray(startArrayNumber);
                if (desiredFile == null)
                {
                    break;
                }

                // The offset inside the file is the array number minus the file's first array. The
                // request is for the arrays still missing, and ReadDataArrayFromFile clips it at
                // the end of the file. For example, asking for 10 from a file covering 0..5 reads
                // 6 arrays (192 bytes), and the next pass then looks for array 6 in another file.
                var rawBytesFlash = DataCommon.ReadDataArrayFromFile(desiredFile.Info.FullName, (startArrayNumber - desiredFile.StartArray), (uint)(arrayCount - result.Count));
                if (rawBytesFlash == null)
                {
                    break;
                }
                // Advancing by the number of arrays read lets the next pass find the following
                // file; an array that does not unpack is skipped, not read again.
                DataCommon.UnpackDataArraysFromBlock(rawBytesFlash, result, GlobalData.TimeZoneOffsetMinutes);
                startArrayNumber += (uint)rawBytesFlash.Length / DataCommon.DataByteWidth;
            } while (arrayCount > result.Count);

            return result;
        }

        public List<PartialRawData> GetPartialRawDatas(uint arrayCount, DateTime startTime)
        {
            throw new NotImplementedException();
        }

        public ushort ErrorCount => throw new NotImplementedException();

        public List<INodeError> GetErrors()
        {
            throw new NotImplementedException();
        }

        public bool ClearErrors()
        {
            throw new NotImplementedException();
        }
        
        public bool Connect()
        {
            // Opens nothing; it only reports whether the main file exists.
            return File.Exists(_path);
        }
        public bool Disconnect()
        {
            return true;
        }

        public void ModifyAddress(ref uint address, int arrayCount)
        {
            // Wraps the address within the flash range in either direction, using DataCommon's
            // rules.
            DataCommon.ModifyAddress(ref address, arrayCount);
        }
    }
}
