/*
 * Serializes a 32-bit float as four bytes in one of two layouts chosen by BigEndian. LSW and MSW
 * expose the packed bytes as two 16-bit words, each read high byte first.
 */
using System;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.DataFieldTypes
{
	public class FloatField : DataFieldBase<float>
	{
		public FloatField(bool bigEndian)
		{
			BigEndian = bigEndian;
		}

		/// <summary>
		/// Packs into a scratch buffer and joins bytes 0 and 1. With BigEndian set on a
		/// little-endian host, 1.0f (0x3F800000) packs as 00 00 3F 80, so LSW is 0x0000 and MSW is
		/// 0x3F80.
		/// </summary>
		public ushort LSW
		{
			get
			{
				// shuffle the bytes 
				var temp = new byte[4];
				uint offset = 0;
				Pack(temp, ref offset);

				return (ushort)((temp[0] << 8) + (temp[1]));
			}
		}

		public ushort MSW
		{
			get
			{
				// shuffle the bytes 
				var temp = new byte[4];
				uint offset = 0;
				Pack(temp, ref offset);

				return (ushort)((temp[2] << 8) + (temp[3]));
			}
		}

		public override uint Length
		{
			get { return 4; }
		}

		public override void Pack(byte[] array, ref uint offset)
		{
			// BitConverter returns bytes in host order, so the layouts below hold for a
			// little-endian host, where temp[0] is the least significant byte.
			var temp = BitConverter.GetBytes(Value);

			// Swaps the two bytes inside each 16-bit word but keeps the low word first.
			if (BigEndian)
			{
				array[offset++] = temp[1];
				array[offset++] = temp[0];
				array[offset++] = temp[3];
				array[offset++] = temp[2];
			}
			else
			{
				// converter doesn't know about weird Campbell byte order...
				array[offset++] = temp[0];
				array[offset++] = temp[1];
				array[offset++] = temp[2];
				array[offset++] = temp[3];
			}
		}

		/// <summary>
		/// Undoes Pack's byte shuffle before converting back to a float. Four bytes must be
		/// available from offset.
		/// </summary>
		public override void UnPack(byte[] array, ref uint offset)
		{
			var temp = new byte[4];

			if (BigEndian)
			{
				temp[1] = array[offset++];
				temp[0] = array[offset++];
				temp[3] = array[offset++];
				temp[2] = array[offset++];
			}
			else
			{
				// converter doesn't know about weird Campbell byte order...
				temp[0] = array[offset++];
				temp[1] = array[offset++];
				temp[2] = array[offset++];
				temp[3] = array[offset++];
			}
			Value = BitConverter.ToSingle(temp, 0);
		}
	}
}
