/*
 * Models the JSON-RPC 2.0 request for a device's partial addresses. The parameterless constructor
 * fixes the version, the method name and an empty Params, and the second constructor fills in
 * serial and token.
 */
using System.Net.Http;
using GarveVio.Proxy.ApiClasses;

namespace GarveVio.Proxy.ApiClasses.GetAllPartials
{
    class GetAllPartialsQuery
    {
        public GetAllPartialsQuery()
        {
            this.@params = new Params();
            this.jsonrpc = "2.0";
            this.method = "getAllPartialAddresses";
        }

        public GetAllPartialsQuery (string serialNumber, string token)
            : this()
        {
            this.@params.serialId = serialNumber;
            this.@params.apiToken = token;
        }

        public string jsonrpc { get; set; }
        public string method { get; set; }
        public int id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public string apiToken { get; set; }
        public string serialId { get; set; }
    }
}
