/*
 * Builds the JSON-RPC "getPartialPackets" request for one sensor address, asking for page 1 of up
 * to 50 packets in format 2 from a start time.
 */
using System;

namespace GarveVio.Proxy.ApiClasses.GetPartialData
{
	public class Params
	{
		public string apiToken { get; set; }
		public string address { get; set; }
		public string startDate { get; set; }
		public int format { get; set; }
		public int page { get; set; }
		public int pageSize { get; set; }
	}

	public class GetPartialDataQuery
	{
		public string jsonrpc { get; set; }
		public string method { get; set; }
		public int id { get; set; }
		public Params @params { get; set; }

		public GetPartialDataQuery(string sensorId, DateTime start, DateTime stop)
		{
			jsonrpc = "2.0";
			method = "getPartialPackets";
			id = 44;
			// startDate is written from the DateTime's own fields, with T and Z as literal
			// characters. There is no UTC conversion, so a local time is sent as it stands.
			@params = new Params()
			{
				address = sensorId,
				startDate = start.ToString("yyyy-MM-ddTHH:mm:ssZ"),
				format = 2,
				page = 1,
				pageSize = 50
			};
		}
	}
}
