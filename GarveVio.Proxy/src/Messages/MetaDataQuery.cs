/*
 * Sets up a ModbusRtuMessageQueryBase with a fixed start register from MetaRegister.FirstRegister
 * and a fixed count; only the device address varies.
 */
using Modbus;
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;

namespace GarveVio.Proxy.Messages
{
	class MetaDataQuery : ModbusRtuMessageQueryBase
	{
		/// <summary>
		/// Reads 32 registers from address 3608.
		/// </summary>
		public MetaDataQuery(byte address) : 
			base(address, (ushort)MetaRegister.FirstRegister, 32)
		{
		}
	}
}
