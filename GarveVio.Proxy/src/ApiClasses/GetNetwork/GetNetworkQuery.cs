/*
 * Models the JSON-RPC getNetwork request; unlike the other queries here, its constructor sets id
 * to the fixed value 45.
 */
using GarveVio.Proxy.ApiClasses;
using System.Net.Http;

namespace GarveVio.Proxy.ApiClasses.GetNetwork
{
    public class Params
    {
        public string apiToken { get; set; }
        public string serialId { get; set; }
    }

    public class GetNetworkQuery
    {
        public string jsonrpc { get; set; }
        public string method { get; set; }
        public int id { get; set; }
        public Params @params { get; set; }

        public GetNetworkQuery(string token, string identifier)
        {
            this.jsonrpc = "2.0";
            this.method = "getNetwork";
            this.id = 45; // This is arbitrary
            // The token and identifier go into this namespace's Params, not the same-named types
            // in the other query namespaces.
            this.@params = new Params { apiToken = token, serialId = identifier };
        }
    }
}
