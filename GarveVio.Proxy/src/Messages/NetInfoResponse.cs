/*
 * A Modbus RTU response whose fields are those of a NetInfo object, in list order. Values are read
 * through Net, because Value always throws.
 */
using System;
using GarveVio.Proxy.StorageClasses;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	public class NetInfoResponse : ModbusRtuMessageResponseBase
	{
		public NetInfoResponse(NetInfo net) 
		{
			Net = net;

			FieldList.AddRange(Net.DataList);
		}

		public NetInfo Net { get; private set; }

		public override double Value
		{
			get
			{
				throw new NotImplementedException("use individual accessors");
			}
		}
	}
}
