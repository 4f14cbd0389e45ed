/*
 * Talks Modbus to one wireless node at unit address 1, over a transport built on first use: TCP
 * for a host:port address and serial otherwise. The register tables GlobalInfo, MetaInfo and
 * CommonData are created lazily and reach the device through GetCurrentTransport. Writes to
 * protected settings go through WriteProtectedMemory, which sets Page to the key value and then
 * back to 0. Logged data sits in external flash as fixed-width arrays. Array numbers map to
 * addresses, ArrayCountByAddress counts arrays up to the write pointer with wrap-around, and
 * ReadBlock fetches registers in chunks of at most 112, switching Page when it crosses a page
 * boundary and restoring Page afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Agent.Core.Logging;
using Agent.Core.Misc;
using GarveVio.Proxy.Messages;
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;
using Modbus;
using ProtocolHelper.Serial;
using ProtocolHelper.TCP;


namespace GarveVio.Proxy
{
    public class NodeProxyBase : INodeProxy
    {
        protected Action<double> ProgressFunc;
        protected GlobalInfo GlobalTable;
        protected MetaInfo MetaInfo;
        protected CommonData CommonData;

        private WirelessNetworkTransport _transport;
        readonly string _address;

        protected ulong NetworkSuperId;
        public const byte ModbusAddress = 0x01;
        /// <summary>
        /// Largest number of registers that ReadBlock asks for in one query.
        /// </summary>
        private const uint ModbusMaxReadSize = 112;

        public const uint MinScanRate = 1;
        public const uint MaxScanRate = 1440;
        public const uint MaxChannel = 13;
        public const uint MinChannel = 1;

        /// <summary>
        /// Inclusive bounds in minutes for the deploy period setter in the supervisor proxy.
        /// </summary>
        public const uint MinDeployPeriod = 5;
        public const uint MaxDeployPeriod = 720;

        /// <summary>
        /// Written to Page to unlock protected memory; writing 0 to Page locks it again.
        /// </summary>
        internal const ushort MemoryKey = 0x6E0C;
        /// <summary>
        /// Command values that the supervisor's Mode setter sends for Normal and Deploy.
        /// </summary>
        internal const short NormalModeCode = 0x1008;
        internal const short DeployModeCode = 0x2009;

        /// <summary>
        /// Guards ReadBlock's page switching and, in the supervisor proxy, the progress callback
        /// and the node list refresh.
        /// </summary>
        protected readonly object SyncLock = new object();

        public NodeProxyBase(WirelessNetworkTransport transport)
        {
            _address = transport.SerialPortName;
            _transport = transport;
            // A failure creating MetaInfo here is swallowed and leaves MetaInfo null; MetaData
            // then creates it again on first use.
            try
            {
                MetaInfo = new MetaInfo(GetCurrentTransport, ModbusAddress);
            }
            catch (Exception)
            {
            }
        }

        public NodeProxyBase(string address)
        {
            _address = address;
            MetaInfo = new MetaInfo(GetCurrentTransport, ModbusAddress);

        }

        public NodeProxyBase(string address, uint serialNumber) : this(address)
        {
            NetworkSuperId = serialNumber;
            // Compares the device's serial number with the given one. On a mismatch the transport
            // created for the check is disposed before ArgumentException is thrown.
            if (!IsCorrectSerialNumber())
            {
                Transport.Dispose();
                throw new ArgumentException($"The serial number provided for this network ( {serialNumber} ) does not match that of the supervisor at this address ( {GlobalData.SerialNumber} ). " +
                                            "Ensure the connection information is correct and the serial number has been entered correctly", nameof(serialNumber));
            }


        }



        /// <summary>
        /// Passes through to the Page value in GlobalData; ProtectFlash, CurrentData and ReadBlock
        /// change it.
        /// </summary>
        private ushort Page
        {
            get { return GlobalData.Page; }
            set { GlobalData.Page = value; }
        }

        private void ProtectFlash( bool protect)
        {
            // Unprotecting writes the key; protecting writes 0.
            Page = protect ? (ushort)0 : MemoryKey;
        }

        /// <summary>
        /// Writes to protected memory go through this. The action runs with Page set to the key
        /// value, and Page is set back to 0 afterwards, also when the action throws.
        /// </summary>
        protected void WriteProtectedMemory(Action action)
        {
            ProtectFlash(false);
            try
            {
                action.Invoke();
            }
            finally
            {
                ProtectFlash(true);
            }
        }


        /// <summary>
        /// Both tables are created on first use and cached, and reach the device through
        /// GetCurrentTransport.
        /// </summary>
        protected GlobalInfo GlobalData => GlobalTable ?? (GlobalTable = new GlobalInfo(GetCurrentTransport, ModbusAddress));

        protected MetaInfo MetaData => MetaInfo ?? (MetaInfo = new MetaInfo(GetCurrentTransport, ModbusAddress));

        protected CommonData CurrentData
        {
            get
            {
                // Read once and then cached for the life of the proxy. Page is set to 0 before the
                // query and is not restored afterwards.
                if (CommonData == null)
                {
                    Page = 0;
                    CommonDataQuery query = new CommonDataQuery(ModbusAddress);
                    CommonDataResponse response = new CommonDataResponse(new CommonData());
                    Transport.SendAndReceive(query, response);
                    CommonData = response.Data;
                }
                return CommonData;
            }
        }

        protected bool IsCorrectSerialNumber()
        {
            return (GlobalData.SerialNumber == NetworkSuperId);
        }

        protected WirelessNetworkTransport GetCurrentTransport()
        {
            return Transport;
        }

        public bool AirplaneMode
        {
            get
            {
                // Airplane mode is bit 1 (value 2) of RadioUsage: 5 reads as false and 7 reads as
                // true.
                return (GlobalData.RadioUsage & 2) > 0;
            }
            set
            {
                // Only that bit changes: setting true on 5 writes 7, and setting false on 7 writes
                // 5. Leaving airplane mode also forces a reading, which can block for about 20
                // seconds, and sets the network clock to the local time zone.
                GlobalData.RadioUsage = (ushort) (value ? GlobalData.RadioUsage | 2 : GlobalData.RadioUsage & ~2);
                if (!value)
                {
                    TakeReadingNow();
                    SetNetworkTime(TimeZoneInfo.Local.Id);
                }
            }
        }

        protected WirelessNetworkTransport Transport
        {
            get
            {
                // Built once on first use and kept until Disconnect sets it to null.
                if (_transport != null)
                    return _transport;
                if( _address == null)
                    throw  new Exception("No port selected");
                // An address containing ':' is split into host and port for TCP; anything else is
                // taken as a serial port name. int.Parse throws if the port part is not a number.
                if (_address.Contains(":"))
                {
                    string host = _address.Split(':')[0];
                    int port = int.Parse(_address.Split(':')[1]);
                    _transport = new WirelessNetworkTransport(new TcpStreamPortManager(host, port));
                }
                else
                    _transport = new WirelessNetworkTransport(new SerialPortManager(WirelessNetworkTransport.Parameters(_address)));

                return _transport;
            }
            set
            {
                // Only null has an effect: it disposes and drops the transport so the next read
                // builds a new one. Non-null values are ignored.
                if (value == null && _transport != null)
                {
                    _transport.Dispose();
                    _transport = null;
                }
            }
        }

        public uint SerialNumber => GlobalData.SerialNumber;

        public string Version => GlobalData.Version;

        public uint ScanIntervalMinutes
        {
            get { return GlobalData.ScanRate; }
            set
            {
                // Accepts 1 to 1440 minutes where 1440 is an exact multiple: 15 and 60 pass, and 7
                // fails because 1440 % 7 = 5. The lower-bound check runs first, so 0 throws
                // ArgumentOutOfRangeException before the modulo runs.
                if (value < MinScanRate || value > MaxScanRate || (MaxScanRate%value) != 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        "Scan Interval constraint: 1440 >= scan rate (minutes) >= 10, and 1440 % scan rate == 0");
                }

                // The GlobalData scan rate is written outside the protected window; the MetaData
                // copy and AlarmTime = 1 are written inside it.
                GlobalData.ScanRate = (ushort) value;
                _ = MetaData.ScanRate;

                WriteProtectedMemory(() =>
                {
                    MetaData.ScanRate = (ushort) value;
                    GlobalData.AlarmTime = 1;
                });
            }
        }

        public DateTime GetNodeTimeUtc()
        {
            return DataCommon.ConvertSampleTimeToUtc(GlobalData.SystemTime, GlobalData.TimeZoneOffsetMinutes);
        }

        public void SetNetworkTime(string timezoneId)
        {
            // Writes the zone's local time, then computes the offset for the SystemTime value read
            // back from GlobalData: a zone at UTC+1 gives 60 minutes.
            GlobalData.SystemTime = TimeZoneUtil.UtctoTZ(DateTime.UtcNow, timezoneId);
            GlobalData.TimeZoneOffsetMinutes = (short)TimeZoneInfo.FindSystemTimeZoneById(timezoneId).GetUtcOffset(GlobalData.SystemTime).TotalMinutes;
        }

        public bool ResetMemory()
        {
            Debug.Write(MetaData.ToString());
            MemoryAddress readAddress = MetaData.StartAddress;
            MemoryAddress writeAddress = MetaData.WriteAddress;
            // Readings are 16 registers each, so a 0x400-register span counts as 64 readings.
            uint dataCount = (writeAddress.Address - readAddress.Address ) / DataCommon.DataRegisterWidth;
            // Any answer other than Yes returns false without writing.
            MessageBoxResult result = MessageBox.Show($"{dataCount} readings on {SerialNumber}", "Ignore Old Data?", MessageBoxButton.YesNoCancel);
            if (result != MessageBoxResult.Yes)
                return false;

            WriteProtectedMemory(() =>
            {
                // Writes the current write address into the data start registers as one long value
                // inside a protected window. The same write is made twice, with a metadata dump
                // before and after each write.
                Transport.WriteLongRegister(ModbusAddress, (ushort)MetaRegister.DataStartAddressLsw, writeAddress.Address);
            });

            Debug.Write(MetaData.ToString());
            WriteProtectedMemory(() =>
            {
                Transport.WriteLongRegister(ModbusAddress, (ushort)MetaRegister.DataStartAddressLsw, writeAddress.Address);
            });

            Debug.Write(MetaData.ToString());
            return true;
        }

        /// <summary>
        /// Counts the arrays from array startArray up to the write pointer; throws for array
        /// numbers at or above MaxDataPoints.
        /// </summary>
        public uint ArrayCountByNumber(uint startArray)
        {
            return ArrayCountByAddress(ArrayNumberToMemoryAddress(startArray).Address);
        }

        public uint ArrayCountByDate(DateTime startDate)
        {
            throw new NotImplementedException("Invalid method for this proxy type");
        }

        MemoryAddress ReadAddress
        {
            get { return MetaData.ExtFlashReadAddress; }
            set { MetaData.ExtFlashReadAddress = value; }
        }

        MemoryAddress WriteAddress => MetaData.ExtFlashWriteAddress;

        public uint ArrayNumber()
        {
            // Index of the array slot that the flash write pointer is on: with 16-register arrays,
            // a pointer 0x40 registers past MinAddress gives 4.
            return (WriteAddress.Address - DataCommon.MinAddress) / DataCommon.DataRegisterWidth;
        }

        public uint FirstArrayNumberAvailable()
        {
            return 0;
        }

        uint ArrayCountByAddress( uint startAddress)
        {
            // Sets Page to 0 and reads the Page register back; any other value is logged and
            // thrown as ApplicationException.
            GlobalData.Page = 0;
            short value = Transport.ReadSingleRegister(ModbusAddress, (ushort)GlobalRegister.Page, 3, 500);
            if (value != 0)
            {
                string message = $"Page mismatch, is {value} when it should be zero (0)";
                ApplicationLog.UseGlobalLogger(MessageLevel.Error, nameof(GarveVioSupervisorProxy ), message);
                throw new ApplicationException(message);
            }

            MemoryAddress writeAddr = WriteAddress;
            MemoryAddress startAddr = new MemoryAddress(startAddress);
            // When the write pointer is behind the start, the count wraps through the end of
            // flash: a start 32 registers past the write pointer gives MaxFlashRegisters - 32
            // registers. Integer division then drops any partial array.
            uint diff = (writeAddr.Address >= startAddr.Address) ?
                writeAddr.Address - startAddr.Address : DataCommon.MaxFlashRegisters - (startAddr.Address - writeAddr.Address);
            return (diff)/ DataCommon.DataRegisterWidth;
        }

        public List<PartialRawData> GetPartialRawDatas(uint arrayCount, uint startArrayNumber)
        {
            List<PartialRawData> result = new List<PartialRawData>();
            // Reads arrayCount arrays from startArrayNumber, wrapping past the last array, and
            // unpacks them using the node's time zone offset.
            byte[] bytes = ReadRawArrays(arrayCount,startArrayNumber).ToArray();
            DataCommon.UnpackDataArraysFromBlock(bytes, result, 
                GlobalData.TimeZoneOffsetMinutes);
            return result;
        }

        MemoryAddress ArrayNumberToMemoryAddress( uint arrayNumber)
        {
            // Array numbers run from 0 to MaxDataPoints - 1, and each array starts
            // DataRegisterWidth registers after the previous one, beginning at MinAddress.
            if ( arrayNumber >= DataCommon.MaxDataPoints)
            { 
                throw new ArgumentOutOfRangeException(nameof(arrayNumber), $"maximum array number is {DataCommon.MaxDataPoints-1}");
            }
            return new MemoryAddress(DataCommon.MinAddress+(arrayNumber*DataCommon.DataRegisterWidth));
        }

        List<byte> ReadRawArrays( uint arrayCount, uint startArrayNumber)
        {
            // arrayCount may equal MaxDataPoints, but the start array must be below it.
            if (arrayCount > DataCommon.MaxDataPoints || startArrayNumber >= DataCommon.MaxDataPoints)
            {
                throw new ArgumentOutOfRangeException(nameof(startArrayNumber), $"maximum values for arrayCount is {DataCommon.MaxDataPoints} and {DataCommon.MaxDataPoints-1} for array number");
            }

            List<byte> results = new List<byte>();
            MemoryAddress readAddr = ArrayNumberToMemoryAddress(startArrayNumber);
            uint end = startArrayNumber + arrayCount;
            // The first read stops at the end of the array area or after the last requested array,
            // whichever comes first.
            MemoryAddress write = new MemoryAddress(DataCommon.MinAddress + (((end > DataCommon.MaxDataPoints) ? DataCommon.MaxDataPoints : end) * DataCommon.DataRegisterWidth));

            results.AddRange(ReadBlock( readAddr, write));

            // A request that runs past the last array continues from array 0: starting at
            // MaxDataPoints - 2 with a count of 5 reads the last two arrays, then arrays 0 to 2.
            if (end > DataCommon.MaxDataPoints)
            {
                readAddr = ArrayNumberToMemoryAddress(0);
                write = ArrayNumberToMemoryAddress(end - DataCommon.MaxDataPoints);
                results.AddRange(ReadBlock(readAddr, write));
            }
            return results;
        }

        public List<PartialRawData> GetPartialRawDatas(uint arrayCount, DateTime startTime)
        {
            throw new NotImplementedException();
        }



        /// <summary>
        /// Reads the registers from start up to end as bytes, under SyncLock. The do-while sends at
        /// least one query.
        /// </summary>
        List<byte> ReadBlock(MemoryAddress start, MemoryAddress end)
        {
            lock (SyncLock)
            {
                List<byte> bytes = new List<byte>();
                ushort lastPage = Page;
                ushort currentPage = lastPage;
                try
                {
                    do
                    {
                        // Registers still to read, counted through the end of flash when end is
                        // behind start.
                        uint difference = end.Address > start.Address ?
                            end.Address - start.Address : DataCommon.MaxFlashRegisters - (start.Address - end.Address);

                        // check for page wrap
                        if (currentPage != start.Page)
                            Page = currentPage = start.Page;

                        // Each query is capped at 112 registers and never crosses offset 0xFFFF:
                        // at offset 0xFFF0 only 16 registers are read, and the next pass switches
                        // Page for the rest.
                        difference = (ushort)(difference > ModbusMaxReadSize ? ModbusMaxReadSize : difference);

                        // check for address wrap
                        if (start.Offset + difference > 0xffff)
                            difference = (ushort)(0xffff - start.Offset + 1);

                        ReadHoldingRegistersQuery query = new ReadHoldingRegistersQuery(ModbusAddress, start.Offset, (ushort)difference);
                        ModbusGenericReadBlockResponse response = new ModbusGenericReadBlockResponse((ushort)difference);
                        Transport.SendAndReceive(query, response, 3, 1000);
                        bytes.AddRange(response.Bytes);
                        start.Address += (ushort)difference;

                    }
                    while (start.Address < end.Address);
                }
                finally
                {
                    // Restores the page that was set on entry, also when a read throws.
                    Page = lastPage;
                }
                return bytes;
            }
        }
        

        IEnumerable<byte> ReadBlock( uint dataReadAddress, uint dataWriteAddress)
        {
            // Equal addresses give null rather than an empty sequence.
            if (dataReadAddress == dataWriteAddress)
                return null;

            MemoryAddress internalEnd = new MemoryAddress(dataWriteAddress);
            MemoryAddress current = new MemoryAddress(dataReadAddress);
            return ReadBlock(current, internalEnd);
        }


        public ushort ErrorCount
        {
            get { return MetaData.ErrorCount; }
            set
            {
                WriteProtectedMemory(() =>
                {
                    MetaData.ErrorCount = value;
                });
            }
        }

        public List<INodeError> GetErrors()
        {
            ushort count = ErrorCount;
            // Error records sit back to back from FirstErrorArray, RegisterCount registers each,
            // so the block read covers count records.
            uint endAddress = (uint)ExtRegister.FirstErrorArray + (count*NodeError.RegisterCount);
            List<INodeError> result = new List<INodeError>();

            List<byte> bytes = new List<byte>();
            if (count <= 0)
                return result;
            bytes.AddRange(ReadBlock( (uint)ExtRegister.FirstErrorArray, endAddress));
            uint index = 0;
            do
            {
                NodeError data = new NodeError();
                try
                {
                    data.UnPack(bytes.ToArray(), ref index);
                    // Entries with error code 0xFFFF are skipped. An entry that fails to unpack is
                    // logged, and the loop continues from the index where UnPack left it.
                    if (data.ErrorCode != 0xffff)
                        result.Add(data);
                }
                catch (Exception ex)
                {
                    ApplicationLog.UseGlobalLogger(new LogEntry(MessageLevel.Exception, "GarveVio.Proxy.NodeProxyBase", ex.Message));
                }
            } while (index < bytes.Count);
            return result;
            
        }

        public bool ClearErrors()
        {
            // Writes zero only when the count is nonzero, and returns true either way.
            if (ErrorCount != 0)
                ErrorCount = 0;
            return true;
        }



        public  bool Connect()
        {
            // Reading Transport builds the transport if none exists; the method returns true
            // without any further check.
            _ = Transport;
            return true;
        }

        public bool Disconnect()
        {
             // Disposes and clears the transport through the setter; the next use builds a new
             // one.
             Transport = null;
            return true;
        }

        public bool EnableDebugMessages
        {
            get { return GlobalData.DebugEnabled; }
            set { GlobalData.DebugEnabled = value; }
        }

        public void TakeReadingNow()
        {
            // Keeps the write pointer to mark the new data start, and the metadata index to detect
            // when a new record arrives.
            MemoryAddress writePointer = MetaData.WriteAddress;
            ushort before = MetaData.MetaDataIndex;

            WriteProtectedMemory(() =>
            {
                // Sets the data start to the current write pointer and AlarmTime to 1 inside one
                // protected window.
                MetaData.StartAddress = writePointer;

                GlobalData.AlarmTime = 1;
            });

            short secondsAndMinutes = Transport.ReadSingleRegister(ModbusAddress, 600, 3, 500);
            // When the low byte of register 600 is below 55, it is set to 57 and written back with
            // the high byte kept: 0x0A14 becomes 0x0A39.
            if ((secondsAndMinutes & 0x00ff) < 55)
            {
                secondsAndMinutes = (short)(secondsAndMinutes & 0xff00);
                secondsAndMinutes += 57;  // add a bit so it will measure soon

                WriteProtectedMemory(() =>
                {
                    Transport.WriteSingleRegister(ModbusAddress, 600, (ushort)secondsAndMinutes);
                });
            }

            DateTime start = DateTime.Now;
            // Polls the metadata index every 5 seconds. Returns once it differs from the starting
            // value, or after about 20 seconds (four polls) if it never changes.
            while ((DateTime.Now - start).TotalSeconds < 20)
            {
                Thread.Sleep(5000);
                if (before != Transport.ReadSingleRegister(ModbusAddress, (ushort)MetaRegister.MetaDataIndex, 3, 500))
                    break;
            }
        }
    }
}
