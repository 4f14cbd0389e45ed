/*
 * An ApplicationException that carries a detail message about failed communication.
 */
using System;

namespace GarveVio.Proxy.Exceptions
{
	public class CommunicationFailedException : ApplicationException
	{
		public CommunicationFailedException(string detail) : base(detail)
		{
		}
	}
}
