/*
 * Models the JSON-RPC 2.0 reply to getAllPartialAddresses, whose result carries the list of
 * address strings.
 */
using System.Collections.Generic;

namespace GarveVio.Proxy.ApiClasses.GetAllPartials
{
    public class GetAllPartialsResponse
    {
        public string jsonrpc { get; set; }
        public int id { get; set; }
        public Result result { get; set; }
    }

    public class Result
    {
        public List<string> addresses { get; set; }
    }
}
