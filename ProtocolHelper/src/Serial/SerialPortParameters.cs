using System.IO.Ports;

namespace ProtocolHelper.Serial
{
    /// <summary>
    /// Table of standard RS-485 serial port initializations, used as paramters to construct serial port
    /// </summary>
    public class SerialPortParameters
    {
        /// <summary>
        /// Only this constructor sets Name; the others leave it null. SerialPortManager passes Name
        /// to the base port constructor.
        /// </summary>
        public SerialPortParameters(string name, int baudrate)
            : this(baudrate)
        {
            Name = name;
        }

        public SerialPortParameters()
            : this(DefaultBaudRate)
        {
        }

        public SerialPortParameters(int baudrate)
            : this(baudrate, DefaultDataBits)
        {
        }

        /// <summary>
        /// Defaults are no handshake, no parity, one stop bit, DTR and RTS off, and the default
        /// timeouts.
        /// </summary>
        public SerialPortParameters(int baudrate, int dataBits)
        {
            Baudrate = baudrate;
            DataBits = dataBits;
            Handshake = Handshake.None;
            Parity = Parity.None;
            Stopbits = StopBits.One;
            DTREnable = false;
            RTSEnable = false;
            ReadTimeout = DefaultTimeout;
            WriteTimeout = DefaultTimeout;
        }

        public string Name { get; set; }
        public int Baudrate { get; set; }
        public int DataBits { get; set; }
        public Handshake Handshake { get; set; }
        public Parity Parity { get; set; }
        public StopBits Stopbits { get; set; }
        public bool DTREnable { get; set; }
        public bool RTSEnable { get; set; }
        /// <summary>
        /// ReadTimeout and WriteTimeout stay DefaultTimeout unless set. They are copied onto the
        /// port before each exchange.
        /// </summary>
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public string NewLineChar { get; set; }
        public int ReceivedBytesThreshold { get; set; }

        public const int DefaultBaudRate = 9600;
        public const int DefaultDataBits = 8;
        public const int DefaultTimeout = 500;
    }
}
