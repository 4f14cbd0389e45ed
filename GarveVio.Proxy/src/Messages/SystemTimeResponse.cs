/*
 * A Modbus RTU response holding a single date-time field, which is read through SystemTimeField
 * because Value always throws.
 */
using System;
using Modbus;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.Messages
{
	public class SystemTimeResponse : ModbusRtuMessageResponseBase
	{
		public SystemTimeResponse()
		{
			SystemTimeField = new CaltetixDateTimeField();
			FieldList.Add(SystemTimeField);
		}

		/// <summary>
		/// FieldList keeps the field created in the constructor, so assigning a new field here
		/// later does not change the message's field list.
		/// </summary>
		public CaltetixDateTimeField SystemTimeField { get; set; }

		public override double Value
		{
			get { throw new NotImplementedException("use individual accessors"); }
		}
	}
}
