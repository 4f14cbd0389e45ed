/*
 * Keeps a local copy of one wireless node's metadata registers and exposes them as properties that
 * talk to the node through a transport. Construction writes 0 to the node's page register, then
 * sends a MetaDataQuery together with a MetaDataResponse that is given this instance. After that,
 * most getters read their register again and overwrite the matching cached field, and setters
 * write the register through the transport. Some getters, such as BoostHigh, BootCount and
 * ScanRate, return only the cached field and cause no traffic. ToString goes through the live
 * getters, while FieldsToString prints only the cached fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarveVio.Proxy.DataFieldTypes;
using GarveVio.Proxy.Messages;
using GarveVio.Proxy.Transport;
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.StorageClasses
{
    /// <summary>
    /// Provides storage and translation for various Node MetaData values
    /// </summary>
    public class MetaInfo : ModbusTableBase
    {
        #region Constructor Definition

        /// <summary>
        /// Chains to the parameterless constructor first, so Name and the Data list exist before
        /// the response object is given this instance. The transport is fetched through the
        /// delegate on every call rather than held directly, so each operation uses whichever
        /// transport the delegate returns at that moment.
        /// </summary>
        public MetaInfo(Func<WirelessNetworkTransport> getCurrentTransport, ushort nodeAddress) : this()
        {
            _transport = getCurrentTransport;
            // Only the low 8 bits of nodeAddress are kept, so for example 300 becomes 44; node
            // addresses are therefore expected to lie in 0 to 255.
            Address = (byte) nodeAddress;

            //set the node to meta mode refresh the register values
            _transport.Invoke().WriteSingleRegister(Address, (ushort)GlobalRegister.Page, 0, 3, 500);
     
            //update the meta-data
            var qry = new MetaDataQuery(Address);
            // The query goes out only after the page write has been issued, and the response
            // object receives a reference to this instance rather than a copy of its values.
            var rsp = new MetaDataResponse(this);
            _transport.Invoke().SendAndReceive(qry, rsp, 3, 2000);
        }
        #endregion

        #region Field definitions
        /// <summary>
        /// Backing fields that cache the last value read from or written to the node; the long
        /// fields all use CDAB order, the same order DataCount's setter uses when it builds its
        /// write block.
        /// </summary>
        readonly UInt16DataField _metaDataIndex = new UInt16DataField(true);
        readonly LongDataField _readAddress = new LongDataField(Int32ByteOrder.CDAB);
        readonly LongDataField _writeAddress = new LongDataField(Int32ByteOrder.CDAB);
        readonly LongDataField _dataStartAddress = new LongDataField(Int32ByteOrder.CDAB);
        readonly LongDataField _dataCount = new LongDataField(Int32ByteOrder.CDAB);
        readonly UInt16DataField _errorWriteAddress = new UInt16DataField(true);
        readonly UInt16DataField _errorReadAddress = new UInt16DataField(true);
        readonly UInt16DataField _errorCount = new UInt16DataField(true);
        readonly UInt16DataField _bootCount = new UInt16DataField(true);
        readonly UInt16DataField _metaWriteCount = new UInt16DataField(true);
        readonly UInt16DataField _scanRateMinutes = new UInt16DataField(true);
        readonly LongDataField _modbusRead = new LongDataField(Int32ByteOrder.CDAB);
        readonly LongDataField _modbusWrite = new LongDataField(Int32ByteOrder.CDAB);
        readonly UInt16DataField _boostHigh = new UInt16DataField(true);
        readonly UInt16DataField _boostLow = new UInt16DataField(true);
        readonly UInt16DataField _warningPowerLevel = new UInt16DataField(true);
        readonly UInt16DataField _indicateTimeout = new UInt16DataField(true);
        readonly UInt16DataField _deployTimeout = new UInt16DataField(true);
        readonly UInt16DataField _setupOffTime = new UInt16DataField(true);
        readonly UInt16DataField _setupOnTime = new UInt16DataField(true);
        readonly UInt16DataField _normalOffTime = new UInt16DataField(true);
        readonly UInt16DataField _normalOnTime = new UInt16DataField(true);
        readonly UInt16DataField _spare4 = new UInt16DataField(true);
        readonly UInt16DataField _eor01 = new UInt16DataField(true);
        readonly UInt16DataField _eor23 = new UInt16DataField(true);
        readonly UInt16DataField _eor45 = new UInt16DataField(true);
        /// <summary>
        /// Assigned only by the two-argument constructor, so it is null on an instance made with
        /// the parameterless constructor alone, and every property that touches the node requires
        /// the two-argument form.
        /// </summary>
        readonly Func<WirelessNetworkTransport> _transport;

        
        #endregion

        /// <summary>
        /// Registers every backing field in one fixed order; MetaDataList and LengthBytes both work
        /// from this list, and any code that walks MetaDataList sees the fields in exactly this
        /// sequence.
        /// </summary>
        public MetaInfo()
        {
            Name = "Metadata";
            Data = new List<IDataField>
            {
                _metaDataIndex,
                _readAddress,
                _writeAddress,
                _dataStartAddress,
                _dataCount,
                _errorWriteAddress,
                _errorReadAddress,
                _errorCount,
                _bootCount,
                _metaWriteCount,
                _scanRateMinutes,
                _modbusRead,
                _modbusWrite,
                _boostHigh,
                _boostLow,
                _warningPowerLevel,
                _indicateTimeout,
                _deployTimeout,
                _setupOffTime,
                _setupOnTime,
                _normalOffTime,
                _normalOnTime,
                _spare4,
                _eor01,
                _eor23,
                _eor45
            };
        }

        /// <summary>
        /// Returns the Data list object itself, not a copy.
        /// </summary>
        public IEnumerable<IDataField> MetaDataList
        {
            get { return Data; }
        }

        /// <summary>
        /// Adds up Length over every field in Data, starting from 0 in a uint accumulator, so an
        /// empty list gives 0.
        /// </summary>
        public uint LengthBytes()
        {
            return Data.Aggregate<IDataField, uint>(0, (current, field) => current + field.Length);
        }
        /// <summary>
        /// Cached only; this class never re-reads it from the node.
        /// </summary>
        public ushort MetaDataIndex
        {
            get { return _metaDataIndex.Value; }
        }
        /// <summary>
        /// Reads a 32-bit value starting at the given register of this node; the address getters
        /// and the DataCount getter store the result in their cached field before returning it.
        /// </summary>
        private uint RefreshMyLongRegister(ushort registerAddress)
        {
            return _transport.Invoke().ReadLongRegister(Address, registerAddress, 3, 200);
        }
        /// <summary>
        /// Casts the register read to ushort, keeping its 16-bit pattern.
        /// </summary>
        private ushort RefreshMyShortRegister(ushort registerAddress)
        {
            return (ushort) _transport.Invoke().ReadSingleRegister(Address, registerAddress, 3, 200);
        }
        /// <summary>
        /// Each get does a fresh read and refreshes _readAddress before wrapping it; each set
        /// writes the long register first and then updates the cached field. WriteAddress,
        /// StartAddress and the two external flash properties below follow the same pattern on
        /// their own registers.
        /// </summary>
        public MemoryAddress ReadAddress
        {
            get
            {
                _readAddress.Value = RefreshMyLongRegister((ushort)MetaRegister.DataReadLsw);
                return new MemoryAddress(_readAddress.Value);
            }
            set
            {
                _transport.Invoke().WriteLongRegister(Address, (ushort)MetaRegister.DataReadLsw, value.Address, 3, 1000);
                _readAddress.Value = value.Address;
            }
        }

        public MemoryAddress WriteAddress
        {
            get
            {
                _writeAddress.Value = RefreshMyLongRegister((ushort)MetaRegister.DataWriteLsw);
                return new MemoryAddress(_writeAddress.Value);
            }
            set
            {
                _transport.Invoke().WriteLongRegister(Address, (ushort)MetaRegister.DataWriteLsw, value.Address, 3, 1000);
                _writeAddress.Value = value.Address;
            }
        }
        public MemoryAddress StartAddress
        {
            get
            {
                _dataStartAddress.Value = RefreshMyLongRegister((ushort)MetaRegister.DataStartAddressLsw);
                return new MemoryAddress(_dataStartAddress.Value);
            }
            set
            {
                _transport.Invoke().WriteLongRegister(Address, (ushort)MetaRegister.DataStartAddressLsw, value.Address, 3, 1000);
                _dataStartAddress.Value = value.Address;
            }
        }
        /// <summary>
        /// Backed by the ModbusWrite registers and cached in _modbusWrite; ExtFlashReadAddress uses
        /// the ModbusRead pair and _modbusRead in the same way.
        /// </summary>
        public MemoryAddress ExtFlashWriteAddress
        {
            get
            {
                _modbusWrite.Value = RefreshMyLongRegister((ushort)MetaRegister.ModbusWriteLsw);
                return new MemoryAddress(_modbusWrite.Value);
            }
            set
            {
                _transport.Invoke().WriteLongRegister(Address, (ushort)MetaRegister.ModbusWriteLsw, value.Address, 3, 1000);
                _modbusWrite.Value = value.Address;
            }
        }
        public MemoryAddress ExtFlashReadAddress
        {
            get
            {
                _modbusRead.Value = RefreshMyLongRegister((ushort)MetaRegister.ModbusReadLsw);
                return new MemoryAddress(_modbusRead.Value);
            }
            set
            {
                _transport.Invoke().WriteLongRegister(Address, (ushort)MetaRegister.ModbusReadLsw, value.Address, 3, 1000);
                _modbusRead.Value = value.Address;
            }
        }
        /// <summary>
        /// Read-only here: each get re-reads the register, and this class changes it only by
        /// setting ErrorCount to 0.
        /// </summary>
        public ushort ErrorWriteAddress
        {
            get
            {
                _errorWriteAddress.Value = RefreshMyShortRegister((ushort)MetaRegister.ErrorWriteAddress);
                return _errorWriteAddress.Value;
            }
        }

        public ushort ErrorReadAddress
        {
            get
            {
                _errorReadAddress.Value = RefreshMyShortRegister((ushort)MetaRegister.ErrorReadAddress);
                return _errorReadAddress.Value;
            }
        }
        /// <summary>
        /// The get re-reads the 32-bit count on every access and refreshes _dataCount.
        /// </summary>
        public uint DataCount
        {
            get
            {
                _dataCount.Value = RefreshMyLongRegister((ushort)MetaRegister.DataArrayCountLsw);
                return _dataCount.Value;
            }
            // Serialises the value in the same CDAB order as _dataCount and writes it as one block
            // starting at the low-word register; the cached field is updated only when WriteBlock
            // returns true.
            set
            {
                var temp = new LongDataField(Int32ByteOrder.CDAB) {Value = value};
                var block = temp.AsBytes();
                if (_transport.Invoke().WriteBlock(Address, (ushort)MetaRegister.DataArrayCountLsw, block, 3, 500))
                    _dataCount.Value = value;
            }
        }
        /// <summary>
        /// The get reads the register directly rather than through RefreshMyShortRegister, with the
        /// same ushort cast.
        /// </summary>
        public ushort ErrorCount
        {
            get
            {
                _errorCount.Value = (ushort) _transport.Invoke().ReadSingleRegister(Address, (ushort)MetaRegister.ErrorCodeCount, 3, 200);
                return _errorCount.Value;
            }
            set
            {
                // Only 0 is acted on: it writes 0 to the error read pointer, the write pointer and
                // the count, in that order, and then caches 0. Any nonzero value returns without
                // writing anything.
                if (value != 0) return;

                _transport.Invoke().WriteSingleRegister(Address, (ushort)MetaRegister.ErrorReadAddress, 0, 3, 200);
                _transport.Invoke().WriteSingleRegister(Address, (ushort)MetaRegister.ErrorWriteAddress, 0, 3, 200);
                _transport.Invoke().WriteSingleRegister(Address, (ushort)MetaRegister.ErrorCodeCount, 0, 3, 200);
                _errorCount.Value = value;
            }
        }
        /// <summary>
        /// BoostHigh and BoostLow, like WarningThreshold, BootCount and MetaDataWriteCount, return
        /// cached values and never read the node.
        /// </summary>
        public ushort BoostHigh
        {
            get { return _boostHigh.Value ; }
        }

        public ushort BoostLow
        {
            get { return _boostLow.Value; }
        }
        /// <summary>
        /// The get returns the cached value; the set writes the register but leaves
        /// _scanRateMinutes unchanged, so ScanRate on this instance still reads the earlier value.
        /// </summary>
        public ushort ScanRate
        {
            get
            {
                return _scanRateMinutes.Value;
            }
            set
            {
                // The short cast keeps the bit pattern in the default unchecked context, so 40000
                // is sent as -25536.
                _transport.Invoke().WriteSingleRegister(Address, (ushort)MetaRegister.ScanRateMinutes, (short)value, 3, 200);
            }
        }
        public ushort WarningThreshold
        {
            get { return _warningPowerLevel.Value; }
        }
        public ushort BootCount
        {
            get { return _bootCount.Value; }
        }
        /// <summary>
        /// The get re-reads the register; the set writes it without touching _deployTimeout, and
        /// the next get reads the node again.
        /// </summary>
        public ushort DeployPeriodSeconds
        {
            get
            {
                _deployTimeout.Value = RefreshMyShortRegister((ushort)MetaRegister.DeployTimeout);
                return _deployTimeout.Value;
            }
            set
            {
                _transport.Invoke().WriteSingleRegister(Address, (ushort)MetaRegister.DeployTimeout, (short) value, 3, 200);
            }
        }
        public ushort DeployOffTime
        {
            get
            {
                _setupOffTime.Value = RefreshMyShortRegister((ushort)MetaRegister.DeployOffTime);
                return _setupOffTime.Value;
            }
            // Writes the value as a one-field block built with the same UInt16DataField settings
            // as the cached field; the WriteBlock result is not checked, and the cache is left for
            // the next get to refresh. The other on-time and off-time setters work the same way.
            set
            {
                var temp = new UInt16DataField(true) {Value = value};
                var block = temp.AsBytes();
                _transport.Invoke().WriteBlock(Address, (ushort)MetaRegister.DeployOffTime, block, 3, 500);
            }
        }
        public ushort DeployOnTime
        {
            get
            {
                _setupOnTime.Value = RefreshMyShortRegister((ushort)MetaRegister.DeployOnTime);
                return _setupOnTime.Value;
            }
            set
            {
                var temp = new UInt16DataField(true) {Value = value};
                var block = temp.AsBytes();
                _transport.Invoke().WriteBlock(Address, (ushort)MetaRegister.DeployOnTime, block, 3, 500);
            }
        }
        public ushort NormalOffTime
        {
            get
            {
                _normalOffTime.Value = RefreshMyShortRegister((ushort)MetaRegister.NormalOffTime);
                return _normalOffTime.Value;
            }
            set
            {
                var temp = new UInt16DataField(true) {Value = value};
                var block = temp.AsBytes();
                _transport.Invoke().WriteBlock(Address, (ushort)MetaRegister.NormalOffTime, block, 3, 500);
            }
        }
        public ushort NormalOnTime
        {
            get
            {
                _normalOnTime.Value = RefreshMyShortRegister((ushort)MetaRegister.NormalOnTime);
                return _normalOnTime.Value;
            }
            set
            {
                var temp = new UInt16DataField(true) {Value = value};
                var block = temp.AsBytes();
                _transport.Invoke().WriteBlock(Address, (ushort)MetaRegister.NormalOnTime, block, 3, 500);
            }
        }
        public ushort MetaDataWriteCount
        {
            get { return _metaWriteCount.Value; }
        }

        /// <summary>
        /// Uses the live getters, so one call issues 14 reads (six 32-bit, eight 16-bit) and
        /// overwrites those cached fields. MetaDataIndex, the boost values, scan rate, warning
        /// threshold, boot count, indicate time and write count come from the cache.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("\nMetaData Index:        {0}\n", MetaDataIndex);
            sb.AppendFormat("Read Address:          {0:X}h\n", ReadAddress.Address);
            sb.AppendFormat("Write Address:         {0:X}h\n", WriteAddress.Address);
            sb.AppendFormat("Start Address:         {0:X}h\n", StartAddress.Address);
            sb.AppendFormat("Read Modbus:           {0:X}h\n", ExtFlashReadAddress.Address);
            sb.AppendFormat("WriteModbus:           {0:X}h\n", ExtFlashWriteAddress.Address);
            sb.AppendFormat("Data Count:            {0}\n", DataCount);
            sb.AppendFormat("Error Address W:       {0}\n", ErrorWriteAddress);
            sb.AppendFormat("Error Address R:       {0}\n", ErrorReadAddress);
            sb.AppendFormat("Error Count:           {0}\n", ErrorCount);
            sb.AppendFormat("Boost High:            {0}\n", BoostHigh);
            sb.AppendFormat("Boost Low:             {0}\n", BoostLow);
            sb.AppendFormat("Scan Rate (m):         {0}\n", ScanRate);
            sb.AppendFormat("dBm Warn Thres (%):    {0}\n", WarningThreshold);
            sb.AppendFormat("Boot Count:            {0}\n", BootCount);
            sb.AppendFormat("Indicate Time (mS):    {0}\n", _indicateTimeout.Value);
            sb.AppendFormat("Deploy Timeout (S):    {0}\n", DeployPeriodSeconds);
            sb.AppendFormat("Deploy SP (mS/10):     {0}\n", DeployOffTime);
            sb.AppendFormat("Deploy ST (mS):        {0}\n", DeployOnTime);
            sb.AppendFormat("Normal SP (mS/10):     {0}\n", NormalOffTime);
            sb.AppendFormat("Normal ST (mS):        {0}\n", NormalOnTime);
            sb.AppendFormat("Meta Data Writes:      {0}\n", MetaDataWriteCount);
            return sb.ToString();
        }
        /// <summary>
        /// Prints only the cached fields and makes no transport call, so it shows whatever the last
        /// read, write or response left. Unlike ToString, it places the Modbus addresses after the
        /// scan rate.
        /// </summary>
        public string FieldsToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("\nMetaData Index:        {0}\n", _metaDataIndex.Value);
            sb.AppendFormat("Read Address:          {0:X}h\n", _readAddress.Value);
            sb.AppendFormat("Write Address:         {0:X}h\n", _writeAddress.Value);
            sb.AppendFormat("Start Address:         {0:X}h\n", _dataStartAddress.Value);
            sb.AppendFormat("Data Count:            {0}\n", _dataCount.Value);
            sb.AppendFormat("Error Address W:       {0}\n", _errorWriteAddress.Value);
            sb.AppendFormat("Error Address R:       {0}\n", _errorReadAddress.Value);
            sb.AppendFormat("Error Count:           {0}\n", _errorCount.Value);
            sb.AppendFormat("Boost High:            {0}\n", _boostHigh.Value);
            sb.AppendFormat("Boost Low:             {0}\n", _boostLow.Value);
            sb.AppendFormat("Scan Rate (m):         {0}\n", _scanRateMinutes.Value);
            sb.AppendFormat("Read Modbus:           {0:X}h\n", _modbusRead.Value);
            sb.AppendFormat("WriteModbus:           {0:X}h\n", _modbusWrite.Value);
            sb.AppendFormat("dBm Warn Thres (%):    {0}\n", _warningPowerLevel.Value);
            sb.AppendFormat("Boot Count:            {0}\n", _bootCount.Value);
            sb.AppendFormat("Indicate Time (mS):    {0}\n", _indicateTimeout.Value);
            sb.AppendFormat("Deploy Timeout (S):    {0}\n", _deployTimeout.Value);
            sb.AppendFormat("Deploy SP (mS/10):     {0}\n", _setupOffTime.Value);
            sb.AppendFormat("Deploy ST (mS):        {0}\n", _setupOnTime.Value);
            sb.AppendFormat("Normal SP (mS/10):     {0}\n", _normalOffTime.Value);
            sb.AppendFormat("Normal ST (mS):        {0}\n", _normalOnTime.Value);
            sb.AppendFormat("Meta Data Writes:      {0}\n", _metaWriteCount.Value);
            return sb.ToString();
        }
    }
}
