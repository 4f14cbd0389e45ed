using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Agent.Common;
using Agent.Core.Logging;
using ProtocolHelper.Serial;
using ProtocolHelper.TypeExtensions;

namespace ProtocolHelper.TCP
{
    /// <summary>
    /// Raw TCP socket. It connects on the first exchange, and again once the connection is lost,
    /// and is reused for later exchanges until Dispose.
    /// </summary>
    public class NetworkPortManager : IPortManager
    {
        /// <summary>
        /// The lock is per instance. Exchanges on one instance run one at a time, but separate
        /// instances do not block each other.
        /// </summary>
        private readonly object _syncLock = new object();
        private Socket _serverSocket;
        private SerialPortManager.PredicateDelegate _finishedRead;
        /// <summary>
        /// Applied as the socket ReceiveTimeout when the socket is created.
        /// </summary>
        private int _readTimeout = 5000; // 5 seconds
        private byte[] _query;
        private byte[] _response;

        public NetworkPortManager(string server, int port)
        {
            PortName = server;
            PortNumber = port;
        }

        /// <summary>
        /// Only affects a socket created after this call. An open connection keeps its current
        /// timeout.
        /// </summary>
        public void ReadTimeoutMilliseconds(int milliseconds)
        {
            _readTimeout = milliseconds;
        }

        private void Send(byte[] data)
        {
            DebugHelper.LogCommData($"NetworkPort {PortName}:{PortNumber}", data, true);
            _serverSocket.Send(data, data.Length, SocketFlags.None);
        }

        /// <summary>
        /// Completion is checked before the first receive, so a check that passes on an empty array
        /// returns without reading. Each Receive waits up to ReceiveTimeout, and a timeout or a
        /// connection closed by the peer throws, which lets the retry resend. The loop also stops,
        /// returning what it has, once the socket reports it is not connected.
        /// </summary>
        private byte[] Read(SerialPortManager.PredicateDelegate finishedCriteria)
        {
            var b = new byte[1];
            var arr = new byte[0];

            while (_serverSocket.Connected && !finishedCriteria(ref arr))                
            {
                if (_serverSocket.Receive(b, 0, b.Length, SocketFlags.None) == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                arr = arr.Append(b[0]);
            }

            DebugHelper.LogCommData("NetworkPort", arr, false);
            return arr;
        }

        /// <summary>
        /// Retried as a unit, so every try resends the whole query before reading again.
        /// </summary>
        private void SendAndRecieveDelegate()
        {
            Send(_query);
            _response = Read(_finishedRead);
        }

        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria)
        {
            return SendAndReceive(data:data, finishedCriteria: finishedCriteria, tries: 3, timeOutmS: 500);
        }

        /// <summary>
        /// Connect failures inside ConnectSocket propagate as exceptions. Null is returned, without
        /// any tries, only when the socket is not connected.
        /// </summary>
        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria, int tries, int timeOutmS)
        {
            lock (_syncLock)
            {
                // Stored in fields because the retried delegate takes no arguments.
                _finishedRead = finishedCriteria;
                _query = data;

              if (_serverSocket == null || !_serverSocket.Connected)
                {
                    _serverSocket?.Close();
                    _serverSocket =  ConnectSocket(PortName, PortNumber);
                }

                if (_serverSocket == null || !_serverSocket.Connected)
                {
                    DebugHelper.LogCommMessage("Network SendAndReceive: null or not connected");
                    return null;
                }

                RetryHelper.RetryOnException(
                    method: SendAndRecieveDelegate,
                    maxTries: tries,
                    timeoutMilliseconds: timeOutmS);
                return _response;
            }
        }

        public string PortName { get; set; }
        public int PortNumber { get; set; }

        /// <summary>
        /// Tries each address from GetHostAddresses, then each from GetHostEntry; the first
        /// successful connect is returned. If every attempt fails, the last connect exception is
        /// thrown. Without one, the lookup error or a generic failure is thrown.
        /// </summary>
        private Socket ConnectSocket(string remoteHost, int portNumber)
        {
            Socket s = null;
            Exception connectException = null;

            // Try GetHostAddresses method first
            foreach (IPAddress address in Dns.GetHostAddresses(remoteHost))
            {
                try
                {
                    var ipe = new IPEndPoint(address, portNumber);
                    DebugHelper.LogCommMessage($"NetworkPortManager ConnectSocket getting socket: {address.ToString()}, port {portNumber}");
                    s = GetSocket(ipe);
                    return s;
                }
                catch (Exception ex)
                {
                    // Exception when connecting - loop to next address
                    connectException = ex;
                    ApplicationLog.UseGlobalLogger(MessageLevel.ERROR, "NetworkPortManager", $"ConnectSocket exception: {ex.ToString()}");
                    continue;
                }
            }

           // No socket found using GetHostAddresses, try the addresses from GetHostEntry instead
            DebugHelper.LogCommMessage($"NetworkPortManager ConnectSocket: GetHostAddress loop unsuccessful, doing GetHostEntry address loop");
            IPHostEntry hostEntry;
            try
            {
                hostEntry = Dns.GetHostEntry(remoteHost);
            }
            catch (Exception unknownHostException)
            {
                // Throw the last Connect exception if we have it, if not throw the exception thrown by GetHostEntry
                throw connectException ?? unknownHostException;
            }

            foreach (var ipe in hostEntry.AddressList.Select(address => new IPEndPoint(address, portNumber)))
            {
                try
                {
                    DebugHelper.LogCommMessage($"NetworkPortManager ConnectSocket getting socket: {ipe.Address.ToString()}, port {portNumber}");
                    s = GetSocket(ipe);
                    return s;
                }
                catch (Exception ex)
                {
                    // Exception when connecting
                    connectException = ex;
                    ApplicationLog.UseGlobalLogger(MessageLevel.ERROR, "NetworkPortManager", $"ConnectSocket exception: {ex.ToString()}");
                }
            }

            // Throw the last Connect exception if we have it, if not throw a generic connection failure
            if (s == null)
            {
                throw connectException ?? new ApplicationException("Unable to connect to '" + remoteHost + "'");
            }

            return s;
        }

        /// <summary>
        /// Waits up to 10 seconds for the connect. On timeout it closes the socket and throws, so
        /// the caller moves on to the next address. EndConnect rethrows errors such as a refused
        /// connection.
        /// </summary>
        private Socket GetSocket(IPEndPoint ipe)
        {
            var s = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            Console.WriteLine("{0:yyyy/MM/dd HH:mm:ss.fff} - Begin Connect", DateTime.Now);
            var result = s.BeginConnect(ipe, null, null);
            var success = result.AsyncWaitHandle.WaitOne(10000 /*milliseconds*/, true);

            if (!success)
            {
                s.Close();
                throw new ApplicationException("Failed to connect remoteHost.");
            }
            Console.WriteLine("{0:yyyy/MM/dd HH:mm:ss.fff} - Finish Connect", DateTime.Now);
            s.EndConnect(result);

            // set read timeout for better performance than system default
            s.ReceiveTimeout = _readTimeout;
            // Disables Nagle batching, so short requests are sent at once.
            s.NoDelay = true;

            return s;
        }

        /// <summary>
        /// Writes to the console, not to the comm log.
        /// </summary>
        public void DisplayBytes(byte[] message)
        {
            foreach (var b in message)
            {
                Console.Write($"{b:X2} ");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Setting the field to null makes the next exchange connect again.
        /// </summary>
        public void Dispose()
        {
            if (_serverSocket == null) return;

            DebugHelper.LogCommMessage("NetworkPortManager Dispose: close socket");
            _serverSocket.Shutdown(SocketShutdown.Both);
            _serverSocket.Close();
            _serverSocket = null;
       }
    }
}
