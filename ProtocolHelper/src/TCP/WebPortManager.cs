/*
 * Exchanges a request with an HTTP endpoint. Each Send builds a fresh POST to the URL in PortName
 * with the bytes as a JSON body and leaves it in postWriter. Read must follow Send: it takes the
 * response to that request and returns the whole body as ASCII bytes. The completion predicate is
 * accepted but never consulted.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Agent.Common;
using ProtocolHelper.Serial;

namespace ProtocolHelper.TCP
{
    public class WebPortManager : IPortManager
    {
        public string PortName { get; set; }

        private SerialPortManager.PredicateDelegate _finishedRead;
        private byte[] _query; // For SendAndRecieveDelegate
        private byte[] _response;
        private HttpWebRequest postWriter;
        private HttpWebResponse postResponse;

        private int _readTimeout = 5000; // 5 seconds

        private int _sendRecieveRetries = 3;

        public WebPortManager(string url)
        {
            PortName = url;

            var request = WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = _readTimeout;
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// GetResponse throws WebException for an error status or timeout. The four-argument
        /// SendAndReceive hands that to RetryHelper, and the two-argument one turns it into null.
        /// </summary>
        protected byte[] Read(SerialPortManager.PredicateDelegate finishedCriteria)
        {
            //read web data
            var webResponse = postWriter.GetResponse();
            using (var dataStream = webResponse.GetResponseStream())
            {
                var reader = new StreamReader(dataStream);
                var responseFromServer = reader.ReadToEnd();

                webResponse.Close();

                // ReadToEnd takes the whole body; characters outside ASCII become '?' in the
                // returned bytes.
                return Encoding.ASCII.GetBytes(responseFromServer);
            }
        }

        protected void Send(byte[] data)
        {
            postWriter = WebRequest.Create(PortName) as HttpWebRequest;

            // If the URL yields a request that is not an HttpWebRequest, nothing is sent and
            // postWriter stays null, so the following Read throws NullReferenceException.
            if (postWriter == null) return;
            postWriter.ContentType = "application/json; charset=utf-8";
            postWriter.Method = "POST";

            postWriter.ContentLength = data.Length;

            using (var stream = postWriter.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
        }

        private void SendAndRecieveDelegate()
        {
            Send(_query);
            _response = Read(_finishedRead);
        }

        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria)
        {

            // Makes one attempt with no retry and turns any failure into a null result.
            try
            {
                Send(data);
                return Read(finishedCriteria);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] SendAndReceive(byte[] data, SerialPortManager.PredicateDelegate finishedCriteria, int tries, int timeOutmS)
        {
            // Request and predicate go through fields because RetryHelper is given the
            // parameterless SendAndRecieveDelegate.
            _finishedRead = finishedCriteria;
            _query = data;

            RetryHelper.RetryOnException(SendAndRecieveDelegate, tries, timeOutmS);
            return _response;
        }
    }
}
