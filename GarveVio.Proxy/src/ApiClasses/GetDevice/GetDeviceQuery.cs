/*
 * Models the JSON-RPC getDevice request, with the token and serial wrapped in this namespace's own
 * Params.
 */
using GarveVio.Proxy.ApiClasses;

namespace GarveVio.Proxy.ApiClasses.GetDevice
{
    public class GetDeviceQuery
    {
        public GetDeviceQuery(string token, string identifier)
        {
            this.jsonrpc = "2.0";
            this.method = "getDevice";
            this.@params = new Params { apiToken = token, serialId = identifier };
        }

        public string jsonrpc { get; set; }
        public string method { get; set; }
        /// <summary>
        /// No constructor sets id, so it stays 0 unless the caller assigns it.
        /// </summary>
        public int id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public string apiToken { get; set; }
        public string serialId { get; set; }
    }
}
