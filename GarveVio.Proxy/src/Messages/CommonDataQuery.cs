/*
 * Sets up a ModbusRtuMessageQueryBase with a fixed start register taken from
 * CurrentDataTable.FirstRegister and a fixed count; the caller supplies only the device address.
 */
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Messages
{
	class CommonDataQuery : ModbusRtuMessageQueryBase
	{
		/// <summary>
		/// Reads 6 registers from address 3703.
		/// </summary>
		public CommonDataQuery(byte address) : 
			base(address, (ushort)CurrentDataTable.FirstRegister, 6)
		{
		}

	}
}
