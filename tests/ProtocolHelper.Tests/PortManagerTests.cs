using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ProtocolHelper.Serial;
using ProtocolHelper.TCP;
using Xunit;

namespace ProtocolHelper.Tests
{
    public class PortManagerTests
    {
        private static readonly byte[] Query = { 1, 2, 3 };
        private static readonly byte[] Reply = { 9, 8, 7 };

        private static bool ThreeBytes(ref byte[] data) => data.Length >= 3;

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Peer on one connection: lets the first query go unanswered, answers the second and
        /// returns the bytes it received.
        /// </summary>
        private static Task<byte[]> Peer(TcpListener listener) => Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                stream.ReadTimeout = 5000;
                var received = new byte[6];
                for (var n = 0; n < received.Length;) n += stream.Read(received, n, received.Length - n);
                stream.Write(Reply, 0, Reply.Length);
                stream.Read(new byte[1], 0, 1); // until the manager closes
                return received;
            }
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task TcpManagersResendAfterTimedOutReply(bool stream)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var peer = Peer(listener);
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                IPortManager manager;
                if (stream)
                {
                    var s = new TcpStreamPortManager("127.0.0.1", port);
                    s.SetReadTimeoutMilliseconds(300);
                    manager = s;
                }
                else
                {
                    var n = new NetworkPortManager("127.0.0.1", port);
                    n.ReadTimeoutMilliseconds(300);
                    manager = n;
                }
                using (manager)
                {
                    Assert.Equal(Reply, manager.SendAndReceive(Query, ThreeBytes, 2, 10));
                }
                Assert.Equal(Query.Concat(Query), await peer);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task WebPostsBodyAndReturnsReply()
        {
            var url = $"http://127.0.0.1:{FreePort()}/";
            using (var http = new HttpListener())
            {
                http.Prefixes.Add(url);
                http.Start();
                var server = Task.Run(() =>
                {
                    var context = http.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                    var reply = Encoding.ASCII.GetBytes("got " + body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return context.Request.HttpMethod;
                });

                var answer = new WebPortManager(url).SendAndReceive(Encoding.ASCII.GetBytes("{\"id\":1}"), ThreeBytes, 1, 10);
                Assert.Equal("got {\"id\":1}", Encoding.ASCII.GetString(answer));
                Assert.Equal("POST", await server);
            }
        }

        [Fact]
        public void WebSingleTryReturnsNullWhenNothingListens()
        {
            var manager = new WebPortManager($"http://127.0.0.1:{FreePort()}/");
            Assert.Null(manager.SendAndReceive(new byte[] { 1 }, ThreeBytes));
        }
    }
}
