/*
 * Carries Modbus register reads and writes to wireless nodes over a serial port. Each method
 * builds a query and a matching response object and passes both, with a try count and timeout, to
 * the base class's SendAndReceive, then reads any value from the filled response. Port settings
 * come from the static Parameters, which DefaultParameters also returns.
 */
using Modbus;
using ProtocolHelper.DataFieldTypes;
using ProtocolHelper.Serial;

namespace GarveVio.Proxy.Transport
{
    public class WirelessNetworkTransport : ModbusTransportBase
    {
        /// <summary>
        /// Static, so port settings can be built without an instance; DefaultParameters returns
        /// these same settings.
        /// </summary>
        public static SerialPortParameters Parameters(string portName)
        {
            // 115200 baud with a 1 s read and 0.5 s write timeout.
            return new SerialPortParameters(115200)
            {
                Name = portName,
                ReadTimeout = 1000,
                WriteTimeout = 500,
            };
        }

        public WirelessNetworkTransport(IPortManager portManager) : base(portManager)
        {
        }

        public short ReadSingleRegister(byte nodeAddress, ushort registerAddress, int tries, int timeOutmS)
        {
            var query = new ReadSingleRegisterQuery(nodeAddress, registerAddress);
            var response = new ReadSingleRegisterResponse();
            SendAndReceive(query, response, tries, timeOutmS);
            // The register comes back signed, so a raw value above 32767 reads as negative, for
            // example 0xFFFF gives -1.
            return response.ValueInt16;
        }

        public void WriteSingleRegister(byte nodeAddress, ushort registerAddress, short value, int tries, int timeOutmS)
        {
            var query = new ModbusRtuWriteSingleQuery(nodeAddress, registerAddress, value);
            var response = new PresetSingleRegisterResponse();
            SendAndReceive(query, response, tries, timeOutmS);
        }

        public uint ReadLongRegister(byte nodeAddress, ushort registerAddress, int tries, int timeOutmS)
        {
            var query = new ReadLongRegisterQuery(nodeAddress, registerAddress);
            // 32-bit registers use reversed word significance on both reads and writes.
            var response = new ReadLongRegisterResponse(Int32ByteOrder.CDAB);
            SendAndReceive(query, response, tries, timeOutmS);
            return response.Data.Value;
        }

        /// <summary>
        /// Only this method has default tries and timeout, 3 tries at 500 ms; the others need them
        /// passed.
        /// </summary>
        public void WriteLongRegister(byte nodeAddress, ushort registerAddress, uint value, int tries = 3, int timeOutmS = 500)
        {
            var data = new LongDataField(Int32ByteOrder.CDAB) { Value = value };
            var query = new PresetLongRegisterQuery(nodeAddress, registerAddress, data);
            var response = new PresetSingleRegisterResponse();
            SendAndReceive(query, response, tries, timeOutmS); 
        }

        protected override SerialPortParameters DefaultParameters(string portName)
        {
            return Parameters(portName);
        }

        /// <summary>
        /// Kept equal to the baud rate in Parameters.
        /// </summary>
        protected override int DefaultBaudRate => 115200;

    }
}
