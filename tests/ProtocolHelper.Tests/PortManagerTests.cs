/*
 * Drives the port managers against local peers: TcpStreamPortManager and NetworkPortManager over a
 * TcpListener, and WebPortManager over an HttpListener. Each peer runs on a task and plays one
 * scripted role, such as ignoring the first query, closing without a reply, or resetting after
 * answering. Meanwhile the test calls SendAndReceive with ThreeBytes as the completeness check.
 * The tests cover resending after a timeout, failing on a closed connection, reconnecting after a
 * drop, an HTTP POST round trip, and the null result when nothing listens.
 */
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

        /// <summary>
        /// This is the completion check given to SendAndReceive: a reply counts as whole once three
        /// bytes have arrived.
        /// </summary>
        private static bool ThreeBytes(ref byte[] data) => data.Length >= 3;

        /// <summary>
        /// Port 0 makes the OS choose a free port, which is released so the caller can bind that
        /// number.
        /// </summary>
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
                // The peer reads six bytes, the query and its resend, before writing anything, so
                // the manager's first read has to time out before a reply comes.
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
                using (var manager = Manager(stream, listener))
                {
                    // The call must get past the unanswered first query, because the peer replies
                    // only after receiving the query twice.
                    Assert.Equal(Reply, manager.SendAndReceive(Query, ThreeBytes, 2, 10));
                }
                // The peer saw the query exactly twice, back to back.
                Assert.Equal(Query.Concat(Query), await peer);
            }
            finally
            {
                listener.Stop();
            }
        }

        private static IPortManager Manager(bool stream, TcpListener listener)
        {
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (stream)
            {
                var s = new TcpStreamPortManager("127.0.0.1", port);
                // The two managers name their timeout setters differently, and both get 300 ms so
                // the unanswered first try ends quickly.
                s.SetReadTimeoutMilliseconds(300);
                return s;
            }
            var n = new NetworkPortManager("127.0.0.1", port);
            n.ReadTimeoutMilliseconds(300);
            return n;
        }

        /// <summary>
        /// Peer on one connection: reads the query, then either closes without a reply or answers
        /// and drops the connection (reset).
        /// </summary>
        private static Task Answer(TcpListener listener, bool reply) => Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                // This reads and discards the query before the peer decides whether to answer.
                client.GetStream().Read(new byte[Query.Length], 0, Query.Length);
                if (!reply) return;
                client.GetStream().Write(Reply, 0, Reply.Length);
                // Linger enabled with a zero timeout makes the close at the end of the using block
                // reset the connection instead of shutting it down normally.
                client.Client.LingerState = new LingerOption(true, 0);
            }
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TcpManagersFailWhenPeerClosesWithoutReply(bool stream)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var manager = Manager(stream, listener))
                {
                    // The peer task is not awaited; it closes the connection right after reading
                    // the query.
                    Answer(listener, false);
                    var exchange = Task.Run(() => manager.SendAndReceive(Query, ThreeBytes, 1, 10));
                    // Waiting on the task's handle for at most 5 s turns a hang into a failed
                    // assertion with a message, and the exchange must then end with an exception.
                    Assert.True(((System.IAsyncResult)exchange).AsyncWaitHandle.WaitOne(5000), "the exchange spins on the closed connection");
                    Assert.NotNull(exchange.Exception);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task NetworkManagerConnectsAgainAfterPeerDrops()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var manager = Manager(false, listener))
                {
                    var dropped = Answer(listener, true);
                    Assert.Equal(Reply, manager.SendAndReceive(Query, ThreeBytes, 1, 10));
                    await dropped;
                    // After the peer has reset, the next call fails; the call after it must
                    // connect again and be accepted by a new Answer task.
                    Assert.ThrowsAny<System.Exception>(() => manager.SendAndReceive(Query, ThreeBytes, 1, 10));
                    Answer(listener, true);
                    Assert.Equal(Reply, manager.SendAndReceive(Query, ThreeBytes, 1, 10));
                }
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
                    // The reply echoes the body, so the test can see it arrived unchanged.
                    var reply = Encoding.ASCII.GetBytes("got " + body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return context.Request.HttpMethod;
                });

                var answer = new WebPortManager(url).SendAndReceive(Encoding.ASCII.GetBytes("{\"id\":1}"), ThreeBytes, 1, 10);
                Assert.Equal("got {\"id\":1}", Encoding.ASCII.GetString(answer));
                // The server task returns the request method, which must be POST.
                Assert.Equal("POST", await server);
            }
        }

        [Fact]
        public void WebSingleTryReturnsNullWhenNothingListens()
        {
            var manager = new WebPortManager($"http://127.0.0.1:{FreePort()}/");
            // With no listener on the port, the short overload returns null instead of throwing.
            Assert.Null(manager.SendAndReceive(new byte[] { 1 }, ThreeBytes));
        }
    }
}
