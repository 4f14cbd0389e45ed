using System;

namespace ProtocolHelper.Serial
{
    /// <summary>
    /// Serial port manager interface allows multiple communications protocols. In this library we've included
    /// Modbus Master and ASCII command/response port managers.
    /// </summary>
    public interface IPortManager : IDisposable
    {
        /// <summary>
        /// Name of the serial port in use
        /// </summary>
        string PortName { get; set; }
        /// <summary>
        /// Send and read synchronously from the serial port
        /// </summary>
        /// <param name="data">Data to send</param>
        /// <param name="finishedCriteria">Call back to see if data received fulfilled application criteria, thus returns the finished data.</param>
        /// <returns>response</returns>
        byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria);
        /// <summary>
        /// Send and read synchronously from the serial port
        /// </summary>
        /// <param name="data">Data to send</param>
        /// <param name="finishedCriteria">call back to see if data received fulfilled application criteria, thus returns the finished data.</param>
        /// <param name="tries">Number of times to resend request</param>
        /// <param name="timeOutmS">Timeout in ms per resend</param>
        /// <returns>response</returns>
        byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria, int tries, int timeOutmS);
    }

    /// <summary>
    /// Serial port events if the port was removed (unplugged)
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Serial port is inserted (or connected)
        /// </summary>
        Insertion = 0,
        /// <summary>
        /// Serial port has been removed (unplugged)
        /// </summary>
        Removal = 1
    }
}
