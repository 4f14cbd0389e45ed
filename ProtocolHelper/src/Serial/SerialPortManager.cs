/*
 * A SerialPort subclass configured from SerialPortParameters that performs request/response
 * exchanges. Each exchange copies the timeouts onto the port, opens it if closed and clears
 * pending input. It then writes the request and reads single bytes until the caller's predicate
 * accepts the buffer, running the write and read together through RetryHelper. A static lock makes
 * exchanges on every instance wait for one another.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using Agent.Common;
using ProtocolHelper.TypeExtensions;

namespace ProtocolHelper.Serial
{
    [DesignerCategory("Code")]
    public class SerialPortManager : SerialPort, IPortManager
    {
        /// <summary>
        /// Called after each received byte with the bytes so far; returning true ends the read. The
        /// array is passed by ref, so a replacement made by the predicate is what later bytes are
        /// appended to and what is returned.
        /// </summary>
        public delegate bool PredicateDelegate(ref Byte[] data);

        private const string ClassName = "ProtocolHelper.Serial.SerialPortManager";

        private readonly SerialPortParameters _parameters;
        private static readonly Object SyncLock = new object();
        private static int _instanceCount;

        string IPortManager.PortName
        {
            get => PortName;
            set => PortName = value;
        }

        public SerialPortManager(SerialPortParameters parameters) :
            base(parameters.Name, parameters.Baudrate, parameters.Parity, parameters.DataBits, parameters.Stopbits)
        {
            _instanceCount++;

            _parameters = parameters;
            Handshake = parameters.Handshake;
            DtrEnable = parameters.DTREnable;
            RtsEnable = parameters.RTSEnable;
        }

        public Byte[] SendAndReceive(byte[] data, PredicateDelegate finishedCriteria)
        {
            return SendAndReceive(
                data: data,
                finishedCriteria: finishedCriteria,
                tries: 2,
                timeOutmS: 500);
        }

        public Byte[] SendAndReceive(byte[] data, PredicateDelegate finishedCriteria, int tries, int timeOutmS)
        {
            lock (SyncLock)
            {
                var response = new byte[256];

                WriteTimeout = _parameters.WriteTimeout;
                ReadTimeout = _parameters.ReadTimeout;

                // try to open if it was closed
                if (!IsOpen)
                    Open();

                // Declare function to try multiple times
                Func<Byte[]> delFunc = () =>
                {
                    Send(data);
                    return Read(finishedCriteria);
                };

                // Input is discarded once, before the attempts, so stale bytes from an earlier
                // exchange are not taken as the start of this response.
                DiscardInBuffer();

                // Try it
                RetryHelper.RetryOnException(() => { response = delFunc(); }, tries, timeOutmS);

                return response;
            }
        }

        public new void Dispose()
        {
            if (IsOpen)
                Close();

            Dispose(true);
        }

        #region Private function implementation

        private byte[] Read(PredicateDelegate finishedCriteria)
        {
            var resp = new byte[0];

            do
            {
                // ReadByte blocks up to ReadTimeout and throws TimeoutException if nothing
                // arrives, which ends the read and passes the exception to RetryHelper.
                resp = resp.Append((byte)ReadByte());
            } while (!finishedCriteria(ref resp));

            DebugHelper.LogCommData("SerialPort", resp, false);
            return resp;
        }

        private void Send(byte[] data)
        {
            DebugHelper.LogCommData("SerialPort", data, true);
            Write(data, 0, data.Length);
        }
        #endregion
    }
}
