/*
 * An ApplicationException that carries a detail message about an unsupported device.
 */
using System;

namespace GarveVio.Proxy.Exceptions
{
	public class DeviceNotSupportedException : ApplicationException
	{
		public DeviceNotSupportedException(string detail) : base(detail)
		{
			
		}
	}
}
