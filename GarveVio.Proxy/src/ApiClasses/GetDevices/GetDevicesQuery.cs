/*
 * Models the JSON-RPC getDevices request. All three constructors set the version and method, and
 * they differ only in whether params is left null, holds just a token, or is a filter the caller
 * built.
 */
using GarveVio.Proxy.ApiClasses;
using Newtonsoft.Json;

namespace GarveVio.Proxy.ApiClasses.GetDevices
{
    public class GetDevicesQuery
    {
        public GetDevicesQuery() {
            this.jsonrpc = "2.0";
            this.method = "getDevices";
        }
        public GetDevicesQuery(string token)
            :this()
        {
            this.@params = new Params { apiToken = token };
        }

        public GetDevicesQuery (Params parameters) 
            : this()
        {
            @params = parameters;
        }

        public string jsonrpc { get; set; }
        public string method { get; set; }
        public int id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public string apiToken { get; set; }
        /// <summary>
        /// Json.NET drops null members from the serialized JSON, so an unset dataType, nodeType or
        /// supervisorId sends no member at all rather than a null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? dataType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? nodeType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? supervisorId { get; set; }
    }
}
