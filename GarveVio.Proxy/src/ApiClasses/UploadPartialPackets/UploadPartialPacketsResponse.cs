/*
 * Holds the JSON-RPC reply to uploadPartialPackets, whose result reports how many packets were
 * processed.
 */
namespace GarveVio.Proxy.ApiClasses.UploadPartialPackets
{
	public class UploadPartialPacketsResponse
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public Result result { get; set; }		
	}

	public class Result
	{
		public int processed { get; set; }
	}
}
