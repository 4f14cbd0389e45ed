/*
 * A Modbus RTU response whose fields are those of a CommonData object, appended in that list's
 * order. Values are read through Data, because Value throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using GarveVio.Proxy.StorageClasses;
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Messages
{
	public class CommonDataResponse : ModbusRtuMessageResponseBase
	{
		public CommonDataResponse(CommonData commonData) 
		{
			Data = commonData;

			FieldList.AddRange(commonData.CommonDataList);
		}

		public CommonData Data { get; private set; }
		public override double Value
		{
			get { throw new NotImplementedException("use individual fields for values"); }
		}
	}
}
