/*
 * Models the JSON-RPC reply to configureDevice, in which result.settings reports readInterval,
 * deploymentPeriod and utcOffset as plain integers.
 */
namespace GarveVio.Proxy.ApiClasses.ConfigureDevice
{
	public class ConfigureDeviceResponse
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public Result result { get; set; }		
	}

	public class Settings
	{
		/// <summary>
		/// These are non-nullable, so a setting absent from the reply reads as 0 after
		/// deserialization.
		/// </summary>
		public int readInterval { get; set; }
		public int deploymentPeriod { get; set; }
		public int utcOffset { get; set; }
	}

	public class Result
	{
		public Settings settings { get; set; }
	}
}
