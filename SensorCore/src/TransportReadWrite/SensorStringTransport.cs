using System.Text;
using Modbus;
using ProtocolHelper.DataFieldTypes;
using ProtocolHelper.Serial;

namespace TransportReadWrite
{
    /// <summary>
    /// Modbus RTU to the sensors of an RS-485 string (8N1). Every exchange is bounded by Tries and
    /// the port's read timeout (ReadTimeout), so an address where nothing answers costs well under a
    /// second. A port that does not answer throws, as the base does; a bad reply returns false or
    /// null.
    /// </summary>
    public class SensorStringTransport : ModbusTransportBase
    {
        public const int Tries = 2;
        public const int ReadTimeout = 200;
        public const int RetryWait = 50;

        /// <summary>
        /// Writing a nonzero value here starts a measurement.
        /// </summary>
        public const ushort TriggerRegister = 0x0118;

        /// <summary>
        /// The model number: 8 ASCII characters in 4 registers.
        /// </summary>
        public const ushort ModelNumberRegister = 0x0200;

        public static SerialPortParameters Parameters(string portName, int baudRate)
        {
            return new SerialPortParameters(portName, baudRate)
            {
                ReadTimeout = ReadTimeout,
                WriteTimeout = ReadTimeout,
            };
        }

        public SensorStringTransport(IPortManager portManager) : base(portManager)
        {
        }

        /// <summary>
        /// Starts a measurement; true when the sensor acknowledged it.
        /// </summary>
        public bool Trigger(byte address)
        {
            var response = new PresetSingleRegisterResponse();
            SendAndReceive(new ModbusRtuWriteSingleQuery(address, TriggerRegister, 1), response, Tries, RetryWait);
            return response.IsValid();
        }

        /// <summary>
        /// The model number without its padding (spaces or zero bytes); null for a bad reply.
        /// </summary>
        public string ReadModelNumber(byte address)
        {
            var response = new ModbusGenericReadBlockResponse(4);
            SendAndReceive(new ReadHoldingRegistersQuery(address, ModelNumberRegister, 4), response, Tries, RetryWait);
            return response.IsValid() ? Encoding.ASCII.GetString(response.Bytes).TrimEnd('\0', ' ') : null;
        }

        /// <summary>
        /// count floats from register on, each two registers low word first (CDAB); null for a bad
        /// reply.
        /// </summary>
        public float[] ReadFloats(byte address, ushort register, int count)
        {
            var response = new ModbusGenericReadBlockResponse((ushort)(2 * count));
            SendAndReceive(new ReadHoldingRegistersQuery(address, register, (ushort)(2 * count)), response, Tries, RetryWait);
            if (!response.IsValid())
                return null;
            var values = new float[count];
            var field = new FloatOrderField(Int32ByteOrder.CDAB);
            uint offset = 0;
            for (var i = 0; i < count; i++)
            {
                field.UnPack(response.Bytes, ref offset);
                values[i] = field.Value;
            }
            return values;
        }

        protected override SerialPortParameters DefaultParameters(string portName)
        {
            return Parameters(portName, DefaultBaudRate);
        }

        protected override int DefaultBaudRate => 115200;
    }
}
