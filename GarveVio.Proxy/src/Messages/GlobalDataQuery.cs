/*
 * Sets up a ModbusRtuMessageQueryBase with a fixed start register from
 * GlobalRegister.FirstRegister and a fixed count; callers choose only the device address.
 */
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	class GlobalDataQuery : ModbusRtuMessageQueryBase
	{
		/// <summary>
		/// Reads 24 registers from address 3584.
		/// </summary>
		public GlobalDataQuery(byte address) : 
			base(address, (ushort)GlobalRegister.FirstRegister, 24)
		{
		}
	}
}
