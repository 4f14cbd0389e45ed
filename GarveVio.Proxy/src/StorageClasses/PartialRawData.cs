/*
 * Holds one partial-data record: index and code bytes, a serial number, a sample time and a
 * 20-byte payload. UnPack reads these from a device buffer and takes a version number from one of
 * two places. For codes outside 208–216 it is read from just after the code; for code 208 it is
 * read from payload offset 16. Pack writes index, code, serial, time and payload back in that
 * order. RawData is marked for JSON here, and OptIn serialization skips any member without such a
 * mark.
 */
using System;
using ProtocolHelper.DataFieldTypes;
using Newtonsoft.Json;


namespace GarveVio.Proxy.StorageClasses
{
	[JsonObject(MemberSerialization.OptIn)]
	public class PartialRawData : GarveVioDataReadingBase, IDataField
	{
		[JsonProperty]
		public byte[] RawData = new byte[20];

		public PartialRawData()
		{
			// The fields that Pack and UnPack create set their own byte order, so this flag only
			// reports the layout.
			BigEndian = true; // all sensor registers are Big Endian
		}

		#region IDataField Interface

		/// <summary>
		/// The same width sizes the buffer that AsBytes allocates.
		/// </summary>
		public uint Length { get; private set; } = DataCommon.DataByteWidth;

		public bool BigEndian { get; set; }

		public byte[] AsBytes()
		{
			var data = new byte[DataCommon.DataByteWidth];
			uint offset = 0;
			Pack(data, ref offset);
			return data;
		}

		/// <summary>
		/// Writes index before code, then the serial in CDAB word order, the time and all 20
		/// payload bytes. Version is not written, and offset ends past the payload.
		/// </summary>
		public void Pack(byte[] array, ref uint offset)
		{
			array[offset++] = Index;
			array[offset++] = Code;

			var serial = new LongDataField(Int32ByteOrder.CDAB) { Value = SerialNumber };
			serial.Pack(array, ref offset);

			var time = new CaltetixDateTimeField(SampleTime);
			time.Pack(array, ref offset);

			foreach (var b in RawData)
				array[offset++] = b;
		}

		public void UnPack(byte[] array, ref uint offset)
		{
			var code = new ByteDataField();
			var index = new ByteDataField();
			var serial = new LongDataField(Int32ByteOrder.CDAB);
			var time = new CaltetixDateTimeField();

			// mark the master and node code
			index.UnPack(array, ref offset);
			Index = index.Value;

			code.UnPack(array, ref offset);
			Code = code.Value;

			// For codes outside 208–216, two version bytes come right after the code. They are
			// read big-endian, so 0x01 and 0x02 give 258. The next 26 bytes then shift left by two
			// and the version bytes go after them, so serial, time and payload parse from the
			// usual offset. This rewrites the caller's array, which must hold offset + 28 bytes.
			if (Code < 208 || Code > 216)
			{
				// the next 2 bytes are the version, swap them with the end of the buffer so we can parse it
				byte[] begin = new byte[2];
				System.Buffer.BlockCopy(array, (int)offset, begin, 0, begin.Length);
				Version = (ushort)((begin[0] * 256) + begin[1]);
				System.Buffer.BlockCopy(array, (int)offset + begin.Length, array, (int)offset, 26);
				System.Buffer.BlockCopy(begin, 0, array, (int)offset + 26, begin.Length);
			}

			serial.UnPack(array, ref offset);
			SerialNumber = serial.Value;

			time.UnPack(array, ref offset);
			SampleTime = time.Value;

			// get global and node registers
			for (var count = 0; count < RawData.Length; count++)
				RawData[count] = array[offset++];

			// For code 208 the version is the big-endian word at payload offset 16, the slot
			// NodeInfo decodes as its version. Codes 209 to 216 leave Version unchanged.
			if (Code == 208)
			{
				var version = new UInt16DataField(true);
				uint configOffset = 16;
				version.UnPack(RawData, ref configOffset);
				Version = version.Value;
			}
		}
		#endregion IDataField Interface
	}
}
