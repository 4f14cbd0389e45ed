/*
 * Walks a device through the vendor's web service from a URL, an API token and a serial number.
 * First it prints the device's network and the device. Then it sets the read interval to 600 and
 * prints the device again, so the two device prints come before and after that change. Last it
 * prints one page of partial data for the network's first member. Every request goes over one
 * WebPortManager.
 */
using System;
using GarveVio.Proxy;
using GarveVio.Proxy.ApiClasses.ConfigureDevice;
using GarveVio.Proxy.ApiClasses.GetDevice;
using GarveVio.Proxy.ApiClasses.GetNetwork;
using GarveVio.Proxy.ApiClasses.GetPartialData;
using Newtonsoft.Json;
using ProtocolHelper.TCP;

namespace GarveVioExample
{
    /// <summary>
    /// --api URL TOKEN SERIAL: asks the web service for the device's network and the device, sets
    /// its read interval to 600 s and reads the device again, then prints the partial data of the
    /// network's first member (the device itself when it has no network).
    /// </summary>
    public static class ApiRun
    {
        public static int Run(params string[] args)
        {
            // The arguments are read by position, so fewer than three give an
            // IndexOutOfRangeException before the try block can catch anything.
            string url = args[0], token = args[1], serial = args[2];
            var port = new WebPortManager(url);
            try
            {
                var network = default(GetNetworkResponse);
                // Each request gets a fresh QueryAndResponse over the shared port, and
                // SendAndRecieve fills in the response through the ref argument.
                new QueryAndResponse<GetNetworkQuery, GetNetworkResponse>(port, null)
                    .SendAndRecieve(new GetNetworkQuery(token, serial), ref network);
                Print("getNetwork", network.result);

                PrintDevice(port, token, serial);

                var configured = default(ConfigureDeviceResponse);
                var configure = new ConfigureDeviceRequest(token, serial);
                // Only readInterval is set on the request's params before it is sent.
                configure.@params.readInterval = 600;
                new QueryAndResponse<ConfigureDeviceRequest, ConfigureDeviceResponse>(port, null)
                    .SendAndRecieve(configure, ref configured);
                Print("configureDevice readInterval=600", configured.result);

                PrintDevice(port, token, serial);

                // A network list that is null or empty makes the comparison false, so the device's
                // own serial is used; with members [X, Y] the address is X's serialId.
                var address = network.result.network?.Count > 0 ? network.result.network[0].serialId : serial;
                var partials = default(GetPartialDataResponse);
                // The range runs from DateTime.MinValue to the current UTC time, so the query is
                // not limited by time.
                var partialQuery = new GetPartialDataQuery(address, DateTime.MinValue, DateTime.UtcNow);
                // The token goes into params after construction, because this query's constructor
                // takes none.
                partialQuery.@params.apiToken = token;
                new QueryAndResponse<GetPartialDataQuery, GetPartialDataResponse>(port, null)
                    .SendAndRecieve(partialQuery, ref partials);
                // Only the page the service returns is printed, beside the total page count; the
                // other pages are not requested.
                Console.WriteLine("getPartialPackets: page {0} of {1}", partials.result.page, partials.result.totalPages);
                Console.WriteLine(partials.result.ToString());
                return 0;
            }
            catch (Exception e)
            {
                // Any failure in the sequence ends the run with exit code 1, and the steps after
                // it are skipped.
                Console.Error.WriteLine("failed: " + e.Message);
                return 1;
            }
        }

        private static void PrintDevice(WebPortManager port, string token, string serial)
        {
            var device = default(GetDeviceResponse);
            new QueryAndResponse<GetDeviceQuery, GetDeviceResponse>(port, null)
                .SendAndRecieve(new GetDeviceQuery(token, serial), ref device);
            Print("getDevice", device.result);
        }

        private static void Print(string title, object result)
        {
            Console.WriteLine(title + ":");
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
        }
    }
}
