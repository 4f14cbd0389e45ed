/*
 * Builds the JSON-RPC "uploadPartialPackets" request, which carries an API token and a list of
 * partial packets as strings.
 */
using System.Collections.Generic;

namespace GarveVio.Proxy.ApiClasses.UploadPartialPackets
{
	public class UploadPartialPacketsRequest
	{
		public string jsonrpc { get; set; }
		public string method { get; set; }
		public int id { get; set; }
		public Params @params { get; set; }

		public UploadPartialPacketsRequest(string token, string id)
		{
			jsonrpc = "2.0";
			method = "uploadPartialPackets";
			// partialPackets is not set here and stays null until it is assigned, so it serializes
			// as null if left alone.
			@params = new Params() { apiToken = token };
		}
	}

	public class Params
	{
		public string apiToken { get; set; }
		public List<string> partialPackets { get; set; }
	}
}
