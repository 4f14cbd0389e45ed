/*
 * A Modbus RTU query for 63 registers, starting at NetInfoRegister.FirstRegister, from one device
 * address.
 */
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	class NetInfoQuery : ModbusRtuMessageQueryBase
	{
		public NetInfoQuery(byte address) : base(address, (ushort)NetInfoRegister.FirstRegister, 63)
		{
		}

		/// <summary>
		/// The cast keeps only the low eight bits, so 0x0105 becomes address 5.
		/// </summary>
		public NetInfoQuery(ushort address) : this((byte)address)
		{
		}
	}
}
