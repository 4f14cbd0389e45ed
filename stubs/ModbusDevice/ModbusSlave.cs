// Stand-in for a Modbus RTU slave device (the wireless-network supervisor, the sensors of an RS-485
// string): it stores and returns registers loaded from a data file, and does nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    /// <summary>
    /// Answers Modbus RTU frames ([slave][function][payload][CRC-16, low byte first]) over TCP on
    /// 127.0.0.1, one register bank per slave address (see DataFile). Functions: 0x03 and 0x04 read,
    /// 0x06 writes one register, 0x10 writes several. A register the bank does not hold gives
    /// exception 2, another function exception 1. A frame with a bad CRC or for a slave without a
    /// bank gets no answer.
    /// Register 3607 is the page register: while it holds a page other than 0 and 0x6E0C, register
    /// r stands for flash address page &lt;&lt; 16 | r of the same bank.
    /// </summary>
    public class ModbusSlave : IDisposable
    {
        public const ushort PageRegister = 3607;
        public const ushort MemoryKey = 0x6E0C;

        private readonly Dictionary<byte, Dictionary<uint, ushort>> _banks;
        private readonly object _bankLock = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public ModbusSlave(string dataFilePath)
        {
            _banks = DataFile.Load(dataFilePath);
        }

        /// <summary>
        /// The port listened on, once started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1 at port (0 picks a free one; see Port).
        /// </summary>
        public void Start(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The value stored at address (a register, or a 32-bit flash address) of a slave's bank;
        /// null if the bank does not hold it.
        /// </summary>
        public ushort? Register(byte slave, uint address)
        {
            lock (_bankLock)
            {
                Dictionary<uint, ushort> bank;
                ushort value;
                if (_banks.TryGetValue(slave, out bank) && bank.TryGetValue(address, out value))
                    return value;
                return null;
            }
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers the frames of one connection until it closes.
        /// </summary>
        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                byte[] frame;
                while ((frame = ReadFrame(stream)) != null)
                {
                    var reply = Answer(frame);
                    if (reply != null)
                        stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Reads one frame; its length follows from the function: 9 bytes plus the byte count for
        /// 0x10, 8 bytes for any other. Null when the connection closes.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            var head = new byte[7];
            if (!ReadAll(stream, head, 0, 2))
                return null;
            var length = 8;
            if (head[1] == 0x10)
            {
                if (!ReadAll(stream, head, 2, 5))
                    return null;
                length = 9 + head[6];
            }
            var frame = new byte[length];
            var have = head[1] == 0x10 ? 7 : 2;
            Array.Copy(head, frame, have);
            return ReadAll(stream, frame, have, length - have) ? frame : null;
        }

        private static bool ReadAll(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var read = stream.Read(buffer, offset, count);
                if (read == 0)
                    return false;
                offset += read;
                count -= read;
            }
            return true;
        }

        private byte[] Answer(byte[] frame)
        {
            var end = frame.Length - 2;
            if (Crc16(frame, end) != (frame[end] | frame[end + 1] << 8))
                return null;
            var slave = frame[0];
            var function = frame[1];
            var register = (ushort)(frame[2] << 8 | frame[3]);
            var word = (ushort)(frame[4] << 8 | frame[5]);
            lock (_bankLock)
            {
                Dictionary<uint, ushort> bank;
                if (!_banks.TryGetValue(slave, out bank))
                    return null;
                switch (function)
                {
                    case 0x03:
                    case 0x04:
                        var reply = new byte[3 + 2 * word];
                        reply[0] = slave;
                        reply[1] = function;
                        reply[2] = (byte)(2 * word);
                        for (var i = 0; i < word; i++)
                        {
                            ushort value;
                            if (!bank.TryGetValue(Key(bank, (ushort)(register + i)), out value))
                                return Exception(slave, function, 2);
                            reply[3 + 2 * i] = (byte)(value >> 8);
                            reply[4 + 2 * i] = (byte)value;
                        }
                        return WithCrc(reply);
                    case 0x06:
                    case 0x10:
                        if (!Write(bank, register, WriteValues(frame)))
                            return Exception(slave, function, 2);
                        return function == 0x06 ? frame : WithCrc(new[] { slave, function, frame[2], frame[3], frame[4], frame[5] });
                    default:
                        return Exception(slave, function, 1);
                }
            }
        }

        /// <summary>
        /// The values a 0x06 or 0x10 frame writes.
        /// </summary>
        private static ushort[] WriteValues(byte[] frame)
        {
            if (frame[1] == 0x06)
                return new[] { (ushort)(frame[4] << 8 | frame[5]) };
            var values = new ushort[frame[6] / 2];
            for (var i = 0; i < values.Length; i++)
                values[i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
            return values;
        }

        /// <summary>
        /// Writes all the values, or none when the bank lacks one of the registers.
        /// </summary>
        private static bool Write(Dictionary<uint, ushort> bank, ushort register, ushort[] values)
        {
            var keys = new uint[values.Length];
            for (var i = 0; i < values.Length; i++)
            {
                keys[i] = Key(bank, (ushort)(register + i));
                if (!bank.ContainsKey(keys[i]))
                    return false;
            }
            for (var i = 0; i < values.Length; i++)
                bank[keys[i]] = values[i];
            return true;
        }

        /// <summary>
        /// The bank address a register stands for under the current page.
        /// </summary>
        private static uint Key(Dictionary<uint, ushort> bank, ushort register)
        {
            ushort page;
            if (register == PageRegister || !bank.TryGetValue(PageRegister, out page) || page == 0 || page == MemoryKey)
                return register;
            return (uint)page << 16 | register;
        }

        private static byte[] Exception(byte slave, byte function, byte code)
        {
            return WithCrc(new[] { slave, (byte)(function | 0x80), code });
        }

        private static byte[] WithCrc(byte[] message)
        {
            var frame = new byte[message.Length + 2];
            Array.Copy(message, frame, message.Length);
            var crc = Crc16(message, message.Length);
            frame[message.Length] = (byte)crc;
            frame[message.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// Modbus CRC-16: polynomial 0xA001 (reflected), initial value 0xFFFF.
        /// </summary>
        private static int Crc16(byte[] data, int length)
        {
            var crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
