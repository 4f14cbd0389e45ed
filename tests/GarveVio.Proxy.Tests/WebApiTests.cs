/*
 * Exercises QueryAndResponse over a WebPortManager against a WebApiServer that is started on a
 * free loopback port and loaded from devices.json beside the test binaries. xUnit builds a new
 * instance per test, so each test gets its own server, and Dispose shuts it down. Send wraps one
 * request/response exchange and can pass parameter names to leave out. Upload seeds two data
 * packets that the partial-data tests then query back. The tests cover a network read, an error
 * reply, a configure-then-read sequence, and packet retrieval with and without a start date.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GarveVio.Proxy.ApiClasses;
using GarveVio.Proxy.ApiClasses.ConfigureDevice;
using GarveVio.Proxy.ApiClasses.GetDevice;
using GarveVio.Proxy.ApiClasses.GetNetwork;
using GarveVio.Proxy.ApiClasses.GetPartialData;
using GarveVio.Proxy.ApiClasses.UploadPartialPackets;
using GarveVio.Proxy.StorageClasses;
using ProtocolHelper;
using ProtocolHelper.TCP;
using WebApi;
using Xunit;

namespace GarveVio.Proxy.Tests
{
    /// <summary>
    /// QueryAndResponse over WebPortManager against the web service stand-in, a fresh one per test.
    /// </summary>
    public class WebApiTests : IDisposable
    {
        private const string Token = "demo-token", Supervisor = "50123", Node = "61003";
        /// <summary>
        /// Start falls half an hour after the 01:00 sample and before the 02:00 one, so a query
        /// from Start returns only the second uploaded packet.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 18, 1, 30, 0, DateTimeKind.Utc);
        private readonly WebApiServer _server;
        private readonly WebPortManager _port;

        public WebApiTests()
        {
            // Binding port 0 lets the OS pick a free port, and the listener is stopped again so
            // the server can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new WebApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json"));
            _server.Start(port);
            _port = new WebPortManager(_server.Url);
        }

        public void Dispose() => _server.Dispose();

        private TResponse Send<TQuery, TResponse>(TQuery query, params string[] omit)
        {
            var response = default(TResponse);
            // A new exchange is made per call over the shared port manager, and it fills response
            // through the ref argument.
            var exchange = new QueryAndResponse<TQuery, TResponse>(_port, null);
            // With no names to omit, the overload without the omit list is used, so the tests
            // reach both forms of SendAndRecieve.
            if (omit.Length == 0)
                exchange.SendAndRecieve(query, ref response);
            else
                exchange.SendAndRecieve(query, ref response, omit);
            return response;
        }

        /// <summary>
        /// Uploads two data arrays of Node, at 01:00 and 02:00, and returns their bytes.
        /// </summary>
        private byte[][] Upload()
        {
            // Hours 1 and 2 each give one packet of Node whose 20 raw bytes all equal the hour and
            // whose sample time is that hour; AsBytes serializes it for upload.
            var arrays = new[] { 1, 2 }.Select(hour => new PartialRawData
            {
                Code = 208, Index = 2, SerialNumber = uint.Parse(Node),
                SampleTime = new DateTime(2024, 3, 18, hour, 0, 0),
                RawData = Enumerable.Repeat((byte)hour, 20).ToArray()
            }.AsBytes()).ToArray();
            var upload = new UploadPartialPacketsRequest(Token, null);
            // Packets travel as Base64 strings in the request's partialPackets list.
            upload.@params.partialPackets = arrays.Select(Convert.ToBase64String).ToList();
            // The server must report both packets processed before any test queries them back.
            Assert.Equal(2, Send<UploadPartialPacketsRequest, UploadPartialPacketsResponse>(upload).result.processed);
            return arrays;
        }

        private GetPartialDataQuery PartialQuery()
        {
            // The window spans one day from Start, and the token is set on params afterwards
            // because this constructor takes none.
            var query = new GetPartialDataQuery(Node, Start, Start.AddDays(1));
            query.@params.apiToken = Token;
            return query;
        }

        [Fact]
        public void GetNetworkRoundTrip()
        {
            var response = Send<GetNetworkQuery, GetNetworkResponse>(new GetNetworkQuery(Token, Supervisor));
            Assert.Equal(45, response.id);
            Assert.Equal(900, response.result.settings.readInterval);
            Assert.Equal(new[] { "61001", "61002", "61003" }, response.result.network.Select(n => n.serialId));
            // network[2] is the third listed node, 61003.
            Assert.Equal("MUX", response.result.network[2].nodeTypeDescription);
        }

        [Fact]
        public void ErrorReplyThrowsWithItsCode()
        {
            var query = new GetNetworkQuery("wrong", Supervisor);
            // A wrong token makes the server answer with an error, which the exchange raises as a
            // plain Exception whose message carries the numeric code between commas.
            var e = Assert.Throws<Exception>(() => Send<GetNetworkQuery, GetNetworkResponse>(query));
            Assert.Contains($", {(int)WebErrors.AUTHENTICATION}, ", e.Message);
        }

        [Fact]
        public void ConfigureDeviceChangesWhatGetDeviceReads()
        {
            var configure = new ConfigureDeviceRequest(Token, Supervisor);
            // Only readInterval is set; the reply echoes the new value, and the following
            // GetDevice must read the same value back, showing the change was kept by the server.
            configure.@params.readInterval = 60;
            Assert.Equal(60, Send<ConfigureDeviceRequest, ConfigureDeviceResponse>(configure).result.settings.readInterval);

            var device = Send<GetDeviceQuery, GetDeviceResponse>(new GetDeviceQuery(Token, Supervisor)).result;
            Assert.Equal(60, device.configuration.readInterval);
        }

        [Fact]
        public void UploadedPacketsFromStartDatePrintAsHex()
        {
            var arrays = Upload();
            var result = Send<GetPartialDataQuery, GetPartialDataResponse>(PartialQuery()).result;
            // ToString prints the node, then one line per packet as "@", time, " val= " and hex;
            // only arrays[1] appears because Start excludes the 01:00 packet.
            var expected = Node + " data=" + Environment.NewLine + "@" + new DateTime(2024, 3, 18, 2, 0, 0) +
                           " val= " + DebugHelper.ByteArrayToHexString(arrays[1]) + Environment.NewLine;
            Assert.Equal(expected, result.ToString());
        }

        [Fact]
        public void OmittedParamsAreLeftOut()
        {
            Upload();
            var result = Send<GetPartialDataQuery, GetPartialDataResponse>(PartialQuery(), "startDate").result;
            Assert.Equal(2, result.partialPackets.Count); // no startDate: every packet
        }
    }
}
