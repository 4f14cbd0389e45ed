using System;
using System.Text;
using Agent.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtocolHelper.Serial;

namespace GarveVio.Proxy
{
    /// <summary>
    /// Sends a query of type T1 as ASCII JSON over a serial port and deserializes the reply as T2.
    /// </summary>
    public class QueryAndResponse<T1, T2>
    {
        private readonly IPortManager _port;
        private readonly SerialPortManager.PredicateDelegate _finishedRead;

        public QueryAndResponse(IPortManager portManager, SerialPortManager.PredicateDelegate finishedDelegate)
        {
            _port = portManager;
            _finishedRead = finishedDelegate;
        }
        /// <summary>
        /// Serialize query into JSON byte array
        /// </summary>
        /// <param name="query">Query object</param>
        /// <param name="omitParameters">Optional parameter names to remove from params</param>
        /// <returns>byte array of the generic query object</returns>
        private byte[] SerializeQueryObject(T1 query, string[] omitParameters)
        {
            // ISO date format keeps timestamps in the JSON readable by the device.
            var serializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
            string serial;
            if (omitParameters == null)
            {
                serial = JsonConvert.SerializeObject(query, serializerSettings);
            }
            else
            {
                var parsed = JObject.Parse(JsonConvert.SerializeObject(query, serializerSettings));
                // Omitting parameters requires the query to serialize with a "params" object
                // holding each named property; otherwise this throws.
                var parameters = (JObject)parsed["params"];
                foreach (var prop in omitParameters)
                {
                    parameters.Property(prop).Remove();
                }
                serial = parsed.ToString();
            }

            // Only the first 200 characters are logged to keep verbose logs short.
            ApplicationLog.UseGlobalLogger(MessageLevel.Verbose, "Q&R Sender", serial.Substring(0, Math.Min(serial.Length, 200)));
            return Encoding.ASCII.GetBytes(serial); // Note : "\r" implied in SendReceive();
        }

        /// <summary>
        /// Send info at the bound query level, and get the response in return
        /// </summary>
        /// <param name="query">Generic query object as sent by implementation</param>
        /// <param name="response">Response object sent to implementation</param>
        private void SendAndGetResponse(byte[] query, ref T2 response)
        {
            var responseArray = _port.SendAndReceive(query, _finishedRead);
            var responseString = Encoding.ASCII.GetString(responseArray);
            ApplicationLog.UseGlobalLogger(MessageLevel.Verbose, "Q&R Sender", responseString.Substring(0, Math.Min(responseString.Length, 200)));
            // Every reply is first checked for an error object; a populated error becomes an
            // exception before the typed parse.
            var error = JsonConvert.DeserializeObject<ApiClasses.ErrorResponse>(responseString);
            if (error.error != null) throw new Exception($"Communication failed for, {error.error.code}, {error.error.message}");
            response = JsonConvert.DeserializeObject<T2>(responseString);
        }

        public void SendAndRecieve(T1 query, ref T2 response)
        {
            SendAndGetResponse(SerializeQueryObject(query, null), ref response);
        }

        public void SendAndRecieve(T1 query, ref T2 response, string[] omitParameterNamesList)
        {
            SendAndGetResponse(SerializeQueryObject(query, omitParameterNamesList), ref response);
        }
    }
}
