/*
 * Holds one node's status reading as an ordered list of typed fields, running from the radio
 * address through the sensor frequency, temperatures, version and array number. The fields are
 * filled in one of two ways: by a response built on NodeDataList, such as NodeInfoResponse, or
 * from a PartialRawData record through UnPackWithPartialData. That method copies the header values
 * and decodes the 20-byte payload into the later fields. Read-only accessors expose the decoded
 * values, and ToString formats them together with configuration flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarveVio.Proxy.DataFieldTypes;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.StorageClasses
{
	public class NodeInfo
	{
		public bool Decimated;
		/// <summary>
		/// NodeInfoQuery uses this as the number of registers to request.
		/// </summary>
		public const int RegisterCount = 20;

		// node specific data fields
		private readonly ExtendedAddressField _radioMacAddress = new ExtendedAddressField(0);
		private readonly ByteDataField _code = new ByteDataField();                             // byte
		private readonly ByteDataField _index = new ByteDataField();                            // byte   
		private readonly LongDataField _serialNumber = new LongDataField(Int32ByteOrder.CDAB);  // unit32
		private readonly CaltetixDateTimeField _time = new CaltetixDateTimeField();
		private readonly UInt16DataField _configuration = new UInt16DataField(true);             // base/super node, debug, etc
		private readonly UInt16DataField _batteryVolts = new UInt16DataField(true);
		private readonly UInt16DataField _signalStrength = new UInt16DataField(true);             // Line Quality
		private readonly Int16DataField _nodeTemp = new Int16DataField(true);
		private readonly FloatField _vwReadingHz = new FloatField(true);
		private readonly Int16DataField _thermistor = new Int16DataField(true);
		private readonly UInt16DataField _auxBattery = new UInt16DataField(true);
		private readonly UInt16DataField _version = new UInt16DataField(true);
		private readonly UInt16DataField _arrayNumber = new UInt16DataField(true);

		public NodeInfo()
		{
			// The list positions are relied on by index. Slot 0 is the radio address, 1 code, 2
			// index, 3 serial, 4 time, 5 configuration, 6 battery, 7 signal, 8 node temperature, 9
			// frequency, 10 thermistor, 11 aux battery, 12 version and 13 array number. Reordering
			// the list breaks UnPackWithPartialData and changes the layout any response built from
			// this list uses.
			NodeDataList = new List<IDataField>
			{
				_radioMacAddress,
				_code,
				_index,
				_serialNumber,
				_time,
				_configuration,
				_batteryVolts,
				_signalStrength,
				_nodeTemp,
				_vwReadingHz,
				_thermistor,
				_auxBattery,
				_version,
				_arrayNumber
			};
		}

		/// <summary>
		/// The setter is public, so replacing the list cuts the link to the private fields that the
		/// accessors read.
		/// </summary>
		public List<IDataField> NodeDataList { get; set; }

		public void UnPackWithPartialData(PartialRawData data)
		{
			// Only records whose Code is 208 are accepted. Null or any other code throws
			// ArgumentException before any field changes.
			if (data == null || data.Code != 208)
				throw new ArgumentException(@"null or wrong data type");

			// Serial number, time, code and index come straight from the record's header. The
			// radio address is not part of the record and keeps whatever value it had.
			SerialNumber = data.SerialNumber;
			_time.Value = data.SampleTime;
			_code.Value = data.Code;
			_index.Value = data.Index;

			// Slots 5 to 13 take 2+2+2+2+4+2+2+2+2 = 20 bytes, exactly the size of RawData.
			// Version falls at payload offset 16, the same offset PartialRawData reads it from for
			// code 208.
			uint offset = 0; // unpack partial data payload into the node information data fields
			for (var j = 5; j <= 13; j++)
				NodeDataList[j].UnPack(data.RawData, ref offset);
		}
		public uint SerialNumber
		{
			get { return _serialNumber.Value; }
			set { _serialNumber.Value = value; }
		}

		public ulong RadioAddress
		{
			get { return _radioMacAddress.Value; }
		}


		public DateTime Time
		{
			get { return _time.Value; }
		}

		public ushort Configuration
		{
			get { return _configuration.Value; }
		}

		public ushort BatteryVolts
		{
			get { return _batteryVolts.Value; }
		}

		public ushort SignalStrength
		{
			get { return _signalStrength.Value; }
		}

		public short NodeTemp
		{
			get { return _nodeTemp.Value; }
		}

		/// <summary>
		/// The stored float is widened to double, so a value such as 0.1f shows float precision
		/// digits, about 0.100000001490116.
		/// </summary>
		public double SensorReadingHz
		{
			get { return _vwReadingHz.Value; }
		}

		public short SensorTemp
		{
			get { return _thermistor.Value; }
		}

		public ushort AuxBat
		{
			get { return _auxBattery.Value; }
		}

		public ushort Version
		{
			get { return _version.Value; }
		}

		public ushort ArrayNumber
		{
			get { return _arrayNumber.Value; }
		}

		/// <summary>
		/// A ConfigInfo is built from the version and configuration words, and its flags fill the
		/// Status block. The measured values follow it.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			var config = ConfigInfo.ConfigInfoFactory(_version.Value, Configuration);
			builder.AppendLine(string.Format("SN:          {0}", SerialNumber));
			// Lowercase hex padded to at least eight digits, so 0x12345 prints as 0x00012345.
			// Wider 64-bit addresses print with more digits.
			builder.AppendLine(string.Format("Radio Addr:  0x{0:x8}", RadioAddress));
			builder.AppendLine(string.Format("Sample Time: {0}", Time));

			builder.AppendFormat("Status\n---------------------\n");
			builder.AppendLine(string.Format("Config:      {0}", config));
			builder.AppendLine(string.Format("IsSuper:     {0}", config.IsNetSuper));
			builder.AppendLine(string.Format("Boost:       {0}", config.Boost));
			builder.AppendLine(string.Format("Test:        {0}", config.Test));
			builder.AppendLine(string.Format("Modbus:      {0}", config.Modbus));
			builder.AppendLine(string.Format("SuperCap:    {0}", config.OffScan));
			builder.AppendLine(string.Format("AuxBat:      {0}", config.AuxBat));
			builder.AppendLine(string.Format("DebugLevel:  {0}", config.DebugLevel));
			builder.AppendLine(string.Format("LPM Exit:    {0}", config.LPMExitCode));
			builder.AppendLine(string.Format("MUX:         {0}", config.Mux));
			builder.AppendLine(string.Format("Hz900:       {0}", config.Hz900));
			builder.AppendLine(string.Format("DeviceType:  {0}", config.GetFirmwareNodeType()));
			builder.AppendFormat("---------------------\n");
			builder.AppendLine(string.Format("Battery:     {0}", BatteryVolts));
			builder.AppendLine(string.Format("Signal %:    {0}", SignalStrength));
			builder.AppendLine(string.Format("Node Temp:   {0}", NodeTemp));
			builder.AppendLine(string.Format("Frequency:   {0}", SensorReadingHz));
			builder.AppendLine(string.Format("Thermistor:  {0}", SensorTemp));
			builder.AppendLine(string.Format("AuxBat:      {0}", AuxBat));
			builder.AppendLine(string.Format("Version:     {0}", Version));
			builder.AppendLine(string.Format("Array #:     {0}", ArrayNumber));

			return builder.ToString();
		}
	}
}
