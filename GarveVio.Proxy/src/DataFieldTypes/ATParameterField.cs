/*
 * Pairs a two-character name, held as one 16-bit word, with a numeric value. Pack and UnPack
 * handle the name first and then the value, and Length is the sum of the two field lengths.
 */
using System.Text;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.DataFieldTypes
{
	public class ATParameterField : IDataField
	{
		/// <summary>
		/// The name word is handled big-endian, while the value uses the CDAB word order of the
		/// helper library.
		/// </summary>
		private readonly UInt16DataField _name = new UInt16DataField(true);
		private readonly LongDataField _data = new LongDataField(Int32ByteOrder.CDAB);

		public ATParameterField()
		{
		}

		public uint Length { get { return _name.Length + _data.Length; } }

		public bool BigEndian { get; set; }

		public string Name
		{
			get { 
				// Takes the low byte of the word as the first character and the high byte as the
				// second. For example, a word of 0x4241 gives the bytes 0x41 and 0x42, which
				// decode as "AB".
				byte[] name = new byte[2];
				name[0] = (byte)(_name.Value & 0xFF);
				name[1] = (byte) (_name.Value >> 8);
				return Encoding.ASCII.GetString(name); // turn little-endian into string
			}
		}

		public ulong Value
		{
			get { return _data.Value; }
		}


		public void Pack(byte[] array, ref uint offset)
		{
			// you should have called the Read sequence to get a valid value
			_name.Pack(array, ref offset);
			_data.Pack(array, ref offset);
		}

		/// <summary>
		/// Reads the name and then the value, advancing offset past both. The array must hold
		/// Length bytes from offset.
		/// </summary>
		public void UnPack(byte[] array, ref uint offset)
		{
			_name.UnPack(array, ref offset);
			_data.UnPack(array, ref offset);
		}

		public override string ToString()
		{
			// Each entry ends in a newline and shows the value in decimal and in hex with at least
			// two digits. For example, 255 prints as "255 (0xFF)".
			return string.Format("{0}: {1} (0x{2:X2})\n", Name, _data.Value, _data.Value);
		}
	}
}
