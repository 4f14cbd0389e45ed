/*
 * Models the getDevices reply, whose result is a bare list of strings rather than an object.
 */
using GarveVio.Proxy.ApiClasses;
using System.Collections.Generic;

namespace GarveVio.Proxy.ApiClasses.GetDevices
{
    class GetDevicesResponse
    {
        public string jsonrpc { get; set; }
        public int id { get; set; }
        public List<string> result { get; set; }
    }
}
