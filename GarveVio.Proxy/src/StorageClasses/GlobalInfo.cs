/*
 * Mirrors the global register table of one wireless node over Modbus, using a transport fetched
 * from a delegate on every call. The full constructor writes the page register to 0 and then fills
 * the ordered field list in one block exchange, which hands this table to the response object.
 * Afterwards, some properties return those cached values and others read or write single registers
 * live. Several writes set the page register to NodeProxyBase.MemoryKey and then set a page value
 * again afterwards, so every member that touches Page changes the same node-side state.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Agent.Core.Logging;
using ProtocolHelper;
using ProtocolHelper.DataFieldTypes;
using GarveVio.Proxy.DataFieldTypes;
using GarveVio.Proxy.Messages;
using GarveVio.Proxy.Transport;
using Modbus;

#endregion

namespace GarveVio.Proxy.StorageClasses
{
    public class GlobalInfo : ModbusTableBase
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so the Data list exists before
        /// GlobalDataResponse is handed this table. The byte cast keeps only the low 8 bits of
        /// nodeAddress in the default unchecked context: 300 becomes 44.
        /// </summary>
        public GlobalInfo(Func<WirelessNetworkTransport> getCurrentTransport, ushort nodeAddress)
            : this()
        {
            _transport = getCurrentTransport;
            Address = (byte)nodeAddress;
            // Writes the page register directly instead of through Page, so the cached _page is
            // not updated here.
            _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.Page, 0, 3, 500);

            GlobalDataQuery query = new GlobalDataQuery(Address);
            GlobalDataResponse response =
                new GlobalDataResponse(this);
            // The response object is given this table, so the cached field values read by getters
            // below come from this exchange.
            _transport().SendAndReceive(query, response, 3, 1000);
        }


        #region
        /// <summary>
        /// The two values are bitwise complements: 0x0002 | 0xfffd = 0xffff, and 0x0002 &amp;
        /// 0xfffd = 0.
        /// </summary>
        public const ushort RADIO_OFF = 0x0002;
        public const ushort RADIO_ON = 0xfffd;

        /// <summary>
        /// Invoked on every access rather than stored once, so each call uses whatever transport
        /// the delegate returns at that moment.
        /// </summary>
        private readonly Func<WirelessNetworkTransport> _transport;

        private readonly UInt16DataField _firmwareVersionMajor = new UInt16DataField(true);
        private readonly UInt16DataField _firmwareVersionMinor = new UInt16DataField(true);
        private readonly UInt16DataField _radioUsage = new UInt16DataField(true);
        /// <summary>
        /// CDAB word order swaps the two 16-bit registers that make up the 32-bit value.
        /// </summary>
        private readonly LongDataField _oscFrequency = new LongDataField(Int32ByteOrder.CDAB);
        private readonly FloatField _firstOrderCoefficient = new FloatField(true);
        private readonly UInt16DataField _sSlotTime = new UInt16DataField(true);
        private readonly UInt16DataField _nSlotTime = new UInt16DataField(true);
        private readonly UInt16DataField _configuration = new UInt16DataField(true);
        private readonly UInt16DataField _alarmTimeMinutes = new UInt16DataField(true);
        private readonly UInt16DataField _minutesToday = new UInt16DataField(true);
        private readonly UInt16DataField _command = new UInt16DataField(true);
        private readonly UInt16DataField _channel = new UInt16DataField(true);
        private readonly UInt16DataField _rtcCalibration = new UInt16DataField(true);
        private readonly LongDataField _serialNumber = new LongDataField(Int32ByteOrder.CDAB);
        private readonly UInt16DataField _modbusTimeout = new UInt16DataField(true);
        private readonly UInt16DataField _scanRateTemp = new UInt16DataField(true);
        private readonly Int16DataField _timeZoneOffsetMinutes = new Int16DataField(true);
        private readonly ByteDataField _minutes = new ByteDataField();
        private readonly ByteDataField _seconds = new ByteDataField();
        private readonly ByteDataField _day = new ByteDataField();
        private readonly ByteDataField _hour = new ByteDataField();
        private readonly ByteDataField _year = new ByteDataField();
        private readonly ByteDataField _month = new ByteDataField();
        private readonly UInt16DataField _page = new UInt16DataField(true);
        #endregion

        public GlobalInfo()
        {
            Name = "Global";

            // One fixed list; GlobalDataList returns this same list and LengthBytes totals the
            // Length of each entry in it.
            Data = new List<IDataField>
                       {
                           _firmwareVersionMajor,
                           _firmwareVersionMinor,
                           _radioUsage,
                           _oscFrequency,
                           _firstOrderCoefficient,
                           _sSlotTime,
                           _nSlotTime,
                           _configuration,
                           _alarmTimeMinutes,
                           _minutesToday,
                           _command,
                           _channel,
                           _rtcCalibration,
                           _serialNumber,
                           _modbusTimeout,
                           _scanRateTemp,
                           _timeZoneOffsetMinutes,
                           _minutes,
                           _seconds,
                           _day,
                           _hour,
                           _year,
                           _month,
                           _page
                       };
        }


        public IEnumerable<IDataField> GlobalDataList
        {
            get { return Data; }
        }

        /// <summary>
        /// Sums each field's Length over Data; an empty list gives 0.
        /// </summary>
        public uint LengthBytes()
        {
            uint size = 0;
            foreach (IDataField field in Data)
            {
                size += field.Length;
            }
            return size;
        }

        private ushort Read(ushort registerAddress)
        {
            // The result is cast to ushort, keeping only its low 16 bits.
            return (ushort)_transport().ReadSingleRegister(Address, registerAddress, 3, 200);
        }

        public string LiveVersion
        {
            get
            {
                // Reads two consecutive registers: the post-increment sends the major address
                // first, then address + 1 for the minor.
                ushort address = (ushort)GlobalRegister.FirmwareVersionMajor;
                _firmwareVersionMajor.Value = Read(address++);
                _firmwareVersionMinor.Value = Read(address);
                // Version formats only the major value, so the minor read here only updates its
                // cache.
                return Version;
            }
        }

        public string Version
        {
            get
            {
                // Uses the cached major value only; a major of 7 yields "7".
                return string.Format("{0}", _firmwareVersionMajor.Value);
            }
        }

        public ushort RadioUsage
        {
            get
            {
                // Each get is a live single-register read that also refreshes the cached field.
                _radioUsage.Value = (ushort)_transport().ReadSingleRegister(Address, 3586, 3, 500);
                return _radioUsage.Value;
            }
            set
            {
                // The write is bracketed by switching the page to MemoryKey and afterwards to 0;
                // the page is not restored to its earlier value.
                Page = NodeProxyBase.MemoryKey;
                //sets the actual value.
                _transport().WriteSingleRegister(Address, 3586, (short)value, 3, 500);
                // Blocks the calling thread for 5 seconds before the page is changed back.
                Thread.Sleep(5000);
                Page = 0;
                // The discarded get re-reads the register so _radioUsage holds the node's value
                // after the write.
                _ = RadioUsage;

            }
        }

        public uint FirmwareVersion()
        {
            return _firmwareVersionMajor.Value;
        }

        public void SendCommand(short code)
        {
            // Reading Page is a live register read, so this costs one extra round trip before the
            // command is written.
            ushort currentPage = Page;
            Page = NodeProxyBase.MemoryKey;
            _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.Command, code, 3, 500);
            // Unlike the RadioUsage and Configuration setters, the page read before the write is
            // put back instead of 0.
            Page = currentPage;
        }

        public short TimeZoneOffsetMinutes
        {
            set
            {
                // unchecked reinterprets the bits: an offset of -60 is sent as 65476. This call
                // passes no retry or timeout arguments, unlike the other writes here.
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.TzOffset, unchecked((ushort)value));
                _timeZoneOffsetMinutes.Value = value;
            }
            get
            {
                // Returns the cached value from the constructor's block read or the last set; no
                // register is read.
                return _timeZoneOffsetMinutes.Value;
            }
        }
        public DateTime SystemTime
        {
            get
            {
                // Asks for three holding registers starting at DateTimeSm; an invalid response
                // throws with the response's LastError.
                ReadHoldingRegistersQuery query = new ReadHoldingRegistersQuery(Address, (ushort)GlobalRegister.DateTimeSm, 3);
                SystemTimeResponse response = new SystemTimeResponse();
                _transport().SendAndReceive(query, response, 2, 2000);
                if (response.IsValid())
                {
                    ApplicationLog.UseGlobalLogger(MessageLevel.Debug, "GlobalInfo", string.Format("{0}", response.SystemTimeField.Value));
                    return response.SystemTimeField.Value;
                }
                throw new Exception(response.LastError);
            }
            set
            {
                ApplicationLog.UseGlobalLogger(MessageLevel.Debug, "GlobalInfo", string.Format("{0}", value));
                // The value written is one second later than the one passed in and logged.
                var field = new CaltetixDateTimeField(value.AddSeconds(1.0));
                var query = new ModbusRtuWriteBlockQuery(Address, (ushort)GlobalRegister.DateTimeSm, field.AsBytes());
                var response = new SetDateTimeResponse();
                _transport().SendAndReceive(query, response, 3, 500);
            }
        }

        public bool DebugEnabled
        {
            get
            {
                // Configuration is a live read here, so the debug state reflects the node's
                // current register.
                ConfigInfo config = ConfigInfo.ConfigInfoFactory(FirmwareVersion(), Configuration);
                return (config.DebugLevel != 0);
            }
            set
            {
                // The setter builds on the cached _configuration value, not a fresh read, and then
                // writes back the whole configuration word through Configuration.
                ConfigInfo info = ConfigInfo.ConfigInfoFactory(
                    FirmwareVersion(),
                    _configuration.Value);
                info.DebugLevel = value ? 1u : 0u;
                Configuration = info.Value;
            }
        }

        public uint OscillatorFrequency
        {
            get { return _oscFrequency.Value; }
        }

        public double FirstOrderCoefficient
        {
            get { return _firstOrderCoefficient.Value; }
        }


        public ushort Configuration
        {
            set
            {
                // Like RadioUsage, the write is made with page 0x6e0c and the page is set to 0
                // afterwards.
                Page = NodeProxyBase.MemoryKey;
                // unchecked keeps the bits: 0x8001 is sent as -32767.
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.Config, unchecked((short)value), 3, 500);
                Page = 0;
                _configuration.Value = value;
            }
            get
            {
                // Each get is a live read that also refreshes the cached value used by ToString
                // and DebugEnabled's setter.
                _configuration.Value = (ushort)_transport().ReadSingleRegister(Address, (ushort)GlobalRegister.Config, 3, 500);
                return _configuration.Value;
            }
        }

        public ushort Channel
        {
            get { return _channel.Value; }
        }

        public ushort RTCCalibration
        {
            set
            {
                // Only the low byte is written: 0x1234 is sent as 0x34 (52). The cached value the
                // getter returns is not updated.
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.RTCCal, (short)(value & 255), 3, 200);
            }
            get
            {
                return (_rtcCalibration.Value);
            }
        }

        public uint SerialNumber
        {
            get { return _serialNumber.Value; }
        }

        public ushort ModbusTimeout
        {
            set
            {
                // Writes through an explicit query and PresetSingleRegisterResponse; the cached
                // value the getter returns is not updated.
                ModbusRtuWriteSingleQuery query = new ModbusRtuWriteSingleQuery(Address, (ushort)GlobalRegister.ModbusTimeout,
                                                                                unchecked((short)value));
                PresetSingleRegisterResponse response = new PresetSingleRegisterResponse();
                _transport().SendAndReceive(query, response, 3, 1000);
            }
            get
            {
                return _modbusTimeout.Value;
            }
        }

        public ushort ScanRate
        {
            set
            {
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.ScanRateTemp, unchecked((short)value), 3, 500);
                // Unlike AlarmTime and RTCCalibration, the cache is updated after the write so the
                // getter reflects it.
                _scanRateTemp.Value = value;
            }
            get
            {
                return (_scanRateTemp.Value);
            }
        }

        public UInt16 AlarmTime
        {
            set
            {
                // The cached _alarmTimeMinutes is not updated by this write.
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.AlarmMinutes, unchecked((short)value), 3, 200);
            }
            get
            {
                return _alarmTimeMinutes.Value;
            }
        }

        /// <summary>
        /// Write-only; the cached _nSlotTime is updated but no getter exposes it.
        /// </summary>
        public ushort NodeSlotTime
        {
            set
            {
                DebugHelper.LogCommMessage(string.Format("writing slottime {0}", value));
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.Nslottime, unchecked((short)value), 3, 500);
                _nSlotTime.Value = value;
            }
        }

        public ushort Page
        {
            get
            {
                // Each get is a live read and refreshes _page, which ToString reports.
                _page.Value = (ushort)_transport().ReadSingleRegister(Address, (ushort)GlobalRegister.Page, 3, 500);
                DebugHelper.LogCommMessage(string.Format("reading page {0}", _page.Value));
                return _page.Value;
            }
            set
            {
                DebugHelper.LogCommMessage(string.Format("writing page {0}", value));
                // (short) keeps the bits in the default unchecked context: 0x8000 is sent as
                // -32768.
                _transport().WriteSingleRegister(Address, (ushort)GlobalRegister.Page, (short)value, 3, 500);
                _page.Value = value;
            }
        }

        /// <summary>
        /// Most lines use cached values, but SystemTime performs a network exchange and throws if
        /// its response is invalid, so ToString can throw too. ConfigInfo is built from the cached
        /// configuration word, not a live read.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            ConfigInfo config = ConfigInfo.ConfigInfoFactory(FirmwareVersion(), _configuration.Value);
            stringBuilder.AppendFormat("Version:     {0}\n", Version);
            stringBuilder.AppendFormat("System Time: {0}\n", SystemTime);
            stringBuilder.AppendFormat("MCLK:        {0}\n", OscillatorFrequency);
            stringBuilder.AppendFormat("Coefficient: {0}\n", FirstOrderCoefficient);
            stringBuilder.AppendFormat("sSlotTime:   {0}\n", _sSlotTime.Value);
            stringBuilder.AppendFormat("nSlotTime:   {0}\n", _nSlotTime.Value);
            stringBuilder.AppendFormat("Config:      {0}\n", config);
            stringBuilder.AppendFormat("DebugLevel:  {0}\n", config.DebugLevel);
            stringBuilder.AppendFormat("LPM Exit:    {0}\n", config.LPMExitCode);
            stringBuilder.AppendFormat("Boost:       {0}\n", config.Boost);
            stringBuilder.AppendFormat("Next Alarm:  {0}\n", _alarmTimeMinutes.Value);
            stringBuilder.AppendFormat("Channel:     {0}\n", Channel);
            stringBuilder.AppendFormat("RTCCal:      {0}\n", RTCCalibration);
            stringBuilder.AppendFormat("SN:          {0}\n", SerialNumber);
            stringBuilder.AppendFormat("ModbusTO:    {0}\n", ModbusTimeout);
            stringBuilder.AppendFormat("ScanRateTemp:{0}\n", _scanRateTemp.Value);
            stringBuilder.AppendFormat("tz min       {0}\n", _timeZoneOffsetMinutes.Value);
            stringBuilder.AppendFormat("minutes:     {0}\n", _minutesToday.Value);
            stringBuilder.AppendFormat("Page:        {0}\n", _page.Value);
            return stringBuilder.ToString();
        }
    }
}
