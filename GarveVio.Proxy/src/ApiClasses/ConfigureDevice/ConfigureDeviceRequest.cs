/*
 * Builds the JSON-RPC 2.0 "configureDevice" request body. Its Params carry the API token, the
 * serial id and up to three optional device settings.
 */
using Newtonsoft.Json;

namespace GarveVio.Proxy.ApiClasses.ConfigureDevice
{
	public class ConfigureDeviceRequest
	{
		public string jsonrpc { get; set; }
		public string method { get; set; }
		public int id { get; set; }
		public Params @params { get; set; }		

		public ConfigureDeviceRequest(string token, string identifier)
		{
			jsonrpc = "2.0";
			method = "configureDevice";
			@params = new Params(token, identifier);
		}
	}

	public class Params
	{
		public Params(string token, string identifier)
		{
			apiToken = token;
			serialId = identifier;
		}
		public string apiToken { get; set; }
		public string serialId { get; set; }

		/// <summary>
		/// The three nullable settings are left out of the serialized JSON while they are null, so
		/// only settings the caller has assigned appear. For example, setting only readInterval
		/// sends apiToken, serialId and readInterval.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? deploymentPeriod { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? readInterval { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int? utcOffset { get; set; }
	}
}
