/*
 * A Modbus RTU response whose fields are those of a NodeInfo object, in the NodeDataList order.
 * Values are read through NodeInformation, because Value always throws.
 */
using System;
using GarveVio.Proxy.StorageClasses;
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Messages
{
	public class NodeInfoResponse : ModbusRtuMessageResponseBase
	{
		public NodeInfoResponse(NodeInfo nodeInfo)
		{
			NodeInformation = nodeInfo;

			FieldList.AddRange(NodeInformation.NodeDataList);
		}

		public NodeInfo NodeInformation { get; private set; }

		public override double Value
		{
			get
			{
				throw new NotImplementedException("use individual accessors");
			}
		}
	}
}
