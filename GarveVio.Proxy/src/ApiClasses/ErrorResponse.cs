/*
 * Models a JSON-RPC error reply: the echoed id plus an error object holding a numeric code, a
 * message and a data string.
 */
namespace GarveVio.Proxy.ApiClasses
{
	class ErrorResponse
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public Error error { get; set; }		
	}

	public class Error
	{
		public int code { get; set; }
		public string message { get; set; }
		public string data { get; set; }
	}
}
