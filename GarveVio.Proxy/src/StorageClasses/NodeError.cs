/*
 * Represents one node error record as a fixed sequence of fields: code, index, serial number,
 * time, error code, battery voltage, node temperature and two spare words. Pack and UnPack walk
 * that sequence in order. The accessor properties read and write the same field objects the list
 * holds, so values from UnPack show up through them at once, and setting them changes what Pack
 * writes. ToString gives a one-line summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.StorageClasses
{
	public class NodeError : INodeError, IDataField
	{
		/// <summary>
		/// Eleven 16-bit registers, that is 22 bytes. Length is computed separately from the fields
		/// themselves.
		/// </summary>
		public const uint RegisterCount = 11;

		// node error data
		private readonly ByteDataField _code = new ByteDataField();                            // byte
		private readonly ByteDataField _index = new ByteDataField();                           // byte   
		private readonly LongDataField _serialNumber = new LongDataField(Int32ByteOrder.CDAB); // unit32
		private readonly CaltetixDateTimeField _time = new CaltetixDateTimeField();
		private readonly UInt16DataField _errorCode = new UInt16DataField(true);
		private readonly UInt16DataField _batteryVoltage = new UInt16DataField(true);
		private readonly Int16DataField _nodeTemp = new Int16DataField(true);
		private readonly UInt16DataField _spare0 = new UInt16DataField(true);
		private readonly UInt16DataField _spare1 = new UInt16DataField(true);

		/// <summary>
		/// The order of the Add calls in the constructor fixes the wire order. Moving one field
		/// shifts every field after it.
		/// </summary>
		private readonly List<IDataField> _fieldList = new List<IDataField>();

		public NodeError()
		{
			_fieldList.Add(_code);
			_fieldList.Add(_index);
			_fieldList.Add(_serialNumber);
			_fieldList.Add(_time);
			_fieldList.Add(_errorCode);
			_fieldList.Add(_batteryVoltage);
			_fieldList.Add(_nodeTemp);
			// The spare words have no accessors. They are still packed and unpacked so that the
			// record keeps its size and positions.
			_fieldList.Add(_spare0);
			_fieldList.Add(_spare1);
		}

		public uint SerialNumber
		{
			get { return _serialNumber.Value; }
			set { _serialNumber.Value = value; }
		}

		public DateTime Time
		{
			get { return _time.Value; }
			set { _time.Value = value; }
		}

		public ushort ErrorCode
		{
			get { return _errorCode.Value; }
			set { _errorCode.Value = value; }
		}

		public ushort BatteryVoltage
		{
			get { return _batteryVoltage.Value; }
			set { _batteryVoltage.Value = value; }
		}

		public short NodeTemp
		{
			get { return _nodeTemp.Value; }
			set { _nodeTemp.Value = value; }
		}
		/// <summary>
		/// Sums the nine field lengths again on each call.
		/// </summary>
		public uint Length
		{
			get { return (uint) _fieldList.Sum(dataField => dataField.Length); }
		}

		/// <summary>
		/// Pack and UnPack do not read this flag. Each field's byte order is fixed when the field
		/// is created.
		/// </summary>
		public bool BigEndian { get; set; }

		/// <summary>
		/// Writes each field in list order, advancing offset by Length in total. The array must
		/// have that much room from offset.
		/// </summary>
		public void Pack(byte[] array, ref uint offset)
		{
			foreach (var dataField in _fieldList)
				dataField.Pack(array, ref offset);
		}

		/// <summary>
		/// Reads the fields in the same order Pack writes them, so a buffer from Pack round-trips.
		/// </summary>
		public void UnPack(byte[] array, ref uint offset)
		{
			foreach (var dataField in _fieldList)
				dataField.UnPack(array, ref offset);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			// Starts with the sortable "s" date-time pattern. Each entry, including the last, is
			// followed by a space.
			sb.Append(string.Format("{0:s} ", Time));
			sb.Append(string.Format("SN={0} ", SerialNumber));
			// Four uppercase hex digits, so an error code of 26 prints as 0x001A.
			sb.Append(string.Format("Code=0x{0:X4} ", ErrorCode));
			sb.Append(string.Format("Voltage={0} ", BatteryVoltage));
			sb.Append(string.Format("Temp={0} ", NodeTemp));

			return sb.ToString();
		}
	}
}
