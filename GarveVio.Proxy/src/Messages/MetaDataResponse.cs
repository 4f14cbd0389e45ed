/*
 * A Modbus RTU response whose fields are those of a MetaInfo object, in list order. Values are
 * read through Meta, because Value always throws.
 */
using System;
using GarveVio.Proxy.StorageClasses;
using Modbus;

namespace GarveVio.Proxy.Messages
{
	public class MetaDataResponse : ModbusRtuMessageResponseBase
	{
		public MetaDataResponse(MetaInfo meta) 
		{
			Meta = meta;

			FieldList.AddRange(Meta.MetaDataList);
		}
		public MetaInfo Meta { get; private set; }

		public override double Value
		{
			get
			{
				throw new NotImplementedException("use individual accessors");
			}
		}
	}
}
