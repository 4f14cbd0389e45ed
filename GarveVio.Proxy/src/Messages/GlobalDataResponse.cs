/*
 * A Modbus RTU response whose fields are those of a GlobalInfo object, in list order. Values are
 * read through GlobalInfo, because Value throws NotImplementedException.
 */
using System;
using GarveVio.Proxy.StorageClasses;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	public class GlobalDataResponse : ModbusRtuMessageResponseBase
	{
		public GlobalDataResponse(GlobalInfo global) 
		{
			GlobalInfo = global;

			FieldList.AddRange(GlobalInfo.GlobalDataList);
		}

		public GlobalInfo GlobalInfo { get; private set; }
		public override double Value
		{
			get { throw new NotImplementedException("use individual fields for values"); }
		}
	}
}
