/*
 * Runs request/response exchanges over one TCP connection opened in the constructor; a failed
 * connect throws from the constructor, and nothing here reconnects. SendAndReceive stores the
 * request and predicate in fields, then RetryHelper runs the write and flush followed by a
 * byte-by-byte read until the predicate accepts. Nothing locks the exchange, so one instance must
 * not run two exchanges at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Agent.Common;
using ProtocolHelper.Serial;

namespace ProtocolHelper.TCP
{
    public class TcpStreamPortManager : IPortManager
    {

        public string PortName { get; set; }
        public int PortNumber { get; set; }

        private SerialPortManager.PredicateDelegate _finishedRead;
        private byte[] _query; // For SendAndRecieveDelegate
        private byte[] _response;
        private int _readTimeout = 5000; // 5 seconds
        private int _sendReceiveRetries = 3;

        private readonly TcpClient _client;
        private readonly NetworkStream _writer;
        private readonly NetworkStream _reader;

        public TcpStreamPortManager(string server, int port)
        {
            PortName = server;
            PortNumber = port;

            _client = new TcpClient();
            _client.Connect(PortName, PortNumber);

            _reader = _client.GetStream();
            _writer = _client.GetStream();

            _reader.ReadTimeout = _readTimeout;
        }

        /// <summary>
        /// Sets the stream's timeout directly; the _readTimeout field keeps its initial 5000.
        /// </summary>
        public void SetReadTimeoutMilliseconds(int milliseconds)
        {
            _reader.ReadTimeout = milliseconds;
        }

        public void SetSendReceiveRetries(int retries)
        {
            _sendReceiveRetries = retries;
        }

        protected byte[] Read(SerialPortManager.PredicateDelegate finishedCriteria)
        {
            var arr = new List<byte>();

            var b = new byte[1]; // one at a time
            do
            {
                // A return of 0 means the peer closed the connection. A silent peer instead makes
                // Read throw IOException after the timeout, and either exception reaches
                // RetryHelper.
                if (_reader.Read(b, 0, 1) == 0)
                    throw new EndOfStreamException("Connection closed by the remote host");
                arr.AddRange(b);
                // _response is rebuilt from all received bytes on each pass, so a change the
                // predicate makes through ref lasts only until the next byte. The version it
                // finally accepts is returned.
                _response = arr.ToArray();
            } while (!finishedCriteria(ref _response));

            DebugHelper.LogCommData("NetworkPort", _response, false);
            return _response;
        }

        protected void Send(byte[] data)
        {
            DebugHelper.LogCommData("NetworkPort ", data, true);

            _writer.Write(data, 0, data.Length);
            _writer.Flush();
        }

        private void SendAndRecieveDelegate()
        {
            Send(_query);
            _response = Read(_finishedRead);
        }

        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria)
        {
            return SendAndReceive(
                data: data,
                finishedCriteria: finishedCriteria, 
                tries: _sendReceiveRetries, 
                timeOutmS: 500);
        }

        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria, int tries, int timeOutmS)
        {
            _finishedRead = finishedCriteria;
            _query = data;

            RetryHelper.RetryOnException(
                method: SendAndRecieveDelegate, 
                maxTries: tries,
                timeoutMilliseconds: timeOutmS);

            return _response;
        }

        // String Functions
        public static byte[] GetBytes(string str)
        {
            // Copies raw UTF-16 code units, two bytes per char, in host byte order with no
            // encoding step: "AB" becomes 41 00 42 00 on a little-endian host.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static string GetString(byte[] bytes)
        {
            // An odd byte count makes BlockCopy throw ArgumentException, because the char buffer
            // holds one byte fewer.
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        public void Dispose()
        {
            DebugHelper.LogCommMessage($"TcpStreamPortManager Close {PortName}:{PortNumber}");
            _reader?.Close();
            _client?.Close();
        }
    }
}
