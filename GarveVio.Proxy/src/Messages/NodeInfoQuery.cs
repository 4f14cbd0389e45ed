/*
 * A Modbus RTU query for NodeInfo.RegisterCount (20) registers, starting at the given parameter
 * address of one device.
 */
using GarveVio.Proxy.StorageClasses;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	class NodeInfoQuery : ModbusRtuMessageQueryBase
	{
		public NodeInfoQuery(byte address, ushort parameterAddress) : 
			base(address, parameterAddress, NodeInfo.RegisterCount)
		{
		}
	}
}
