/*
 * Holds the JSON-RPC reply to getPartialPackets: the echoed id and its result object.
 */
namespace GarveVio.Proxy.ApiClasses.GetPartialData
{
	public class GetPartialDataResponse
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public Result result { get; set; }
	}
}
