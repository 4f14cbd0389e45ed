using System;
using ProtocolHelper.Serial;

namespace Modbus
{
    /// <summary>
    /// Sends Modbus RTU queries through a port manager and fills their responses. A bad reply
    /// leaves the response invalid (IsValid, LastError); a port that does not answer throws.
    /// </summary>
    public abstract class ModbusTransportBase : IDisposable
    {
        private readonly IPortManager _portManager;

        protected ModbusTransportBase(IPortManager portManager)
        {
            _portManager = portManager;
        }

        /// <summary>
        /// The port's name: a serial port, or the host of a TCP port.
        /// </summary>
        public string SerialPortName => _portManager.PortName;

        protected abstract SerialPortParameters DefaultParameters(string portName);

        protected abstract int DefaultBaudRate { get; }

        /// <summary>
        /// Sends with the port manager's own number of tries and timeout.
        /// </summary>
        public void SendAndReceive(ModbusRtuMessageQueryBase query, ModbusRtuMessageBase response)
        {
            response.UnPack(_portManager.SendAndReceive(query.AsBytes(), ReplyComplete), query);
        }

        public void SendAndReceive(ModbusRtuMessageQueryBase query, ModbusRtuMessageBase response, int tries, int timeOutmS)
        {
            response.UnPack(_portManager.SendAndReceive(query.AsBytes(), ReplyComplete, tries, timeOutmS), query);
        }

        public void WriteSingleRegister(byte address, ushort registerAddress, ushort value)
        {
            SendAndReceive(new ModbusRtuWriteSingleQuery(address, registerAddress, unchecked((short)value)),
                new PresetSingleRegisterResponse());
        }

        /// <summary>
        /// Writes a block of bytes to consecutive registers from registerAddress (function 0x10);
        /// true when the device acknowledged the write.
        /// </summary>
        public bool WriteBlock(byte address, ushort registerAddress, byte[] block, int tries, int timeOutmS)
        {
            var response = new ModbusWriteResponse();
            SendAndReceive(new ModbusRtuWriteBlockQuery(address, registerAddress, block), response, tries, timeOutmS);
            return response.IsValid();
        }

        /// <summary>
        /// Tells a complete reply from its function code: an exception reply is 5 bytes, a read
        /// reply 5 bytes plus its byte count, a write reply 8 bytes.
        /// </summary>
        private static bool ReplyComplete(ref byte[] data)
        {
            if (data.Length < 3)
                return false;
            if ((data[1] & 0x80) != 0)
                return data.Length >= 5;
            if (ModbusRtuMessageBase.IsReadFunction(data[1]))
                return data.Length >= data[2] + 5;
            return data.Length >= 8;
        }

        public void Dispose()
        {
            _portManager.Dispose();
        }
    }
}
