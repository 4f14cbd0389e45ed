// Stand-in for the vendor's web service of the wireless-network supervisors (JSON-RPC 2.0 over HTTP
// POST): it answers from a data file of devices and keeps what it is sent, and does nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    /// <summary>
    /// Serves JSON-RPC 2.0 requests posted to http://127.0.0.1:PORT/. The data file holds the
    /// account's "apiToken" and its "devices", each with serialId, supervisorId (null for a
    /// supervisor; a node names its supervisor's serial), dataType, dataTypeDescription, nodeType,
    /// nodeTypeDescription and settings (readInterval, deploymentPeriod, utcOffset). A device's
    /// network is the devices whose supervisorId is its serial. Its "partialPackets" (optional) are
    /// taken as uploaded before.
    /// Methods (every one takes apiToken): getDevice and getNetwork (serialId), configureDevice
    /// (serialId and any of the settings), uploadPartialPackets (partialPackets: 32-byte data arrays
    /// in Base64; the address of a packet is the serial it carries), getPartialPackets (address,
    /// optional startDate, format 2 = Base64, page from 1, pageSize). State lives in memory only.
    /// Errors come back in an error object with HTTP status 200.
    /// </summary>
    public class WebApiServer : IDisposable
    {
        // The service's error codes: JSON-RPC 2.0's and the server-defined ones.
        private const int ParseError = -32700, InvalidRequest = -32600, InvalidMethod = -32601,
            InvalidParams = -32602, InternalError = -32603, Authentication = -32002,
            InvalidIdentifier = -32003, InvalidFormat = -32004;

        private static readonly string[] PropertyNames = { "dataType", "dataTypeDescription", "nodeType", "nodeTypeDescription" };
        private static readonly string[] SettingNames = { "readInterval", "deploymentPeriod", "utcOffset" };

        private readonly string _token;
        private readonly List<JObject> _devices;
        private readonly List<Packet> _packets = new List<Packet>();
        private readonly Dictionary<string, Func<JObject, JToken>> _methods;
        private readonly object _lock = new object();
        private HttpListener _listener;

        private class Packet
        {
            public string Address;
            public DateTime Time;
            public string Value;
        }

        private class RpcError : Exception
        {
            public readonly int Code;

            public RpcError(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        public WebApiServer(string dataFilePath)
        {
            var data = JObject.Parse(File.ReadAllText(dataFilePath));
            _token = (string)data["apiToken"];
            _devices = data["devices"].Children<JObject>().ToList();
            if (data["partialPackets"] != null)
                _packets.AddRange(data["partialPackets"].Select(p => Decode((string)p)));
            _methods = new Dictionary<string, Func<JObject, JToken>>
            {
                { "getDevice", GetDevice },
                { "getNetwork", GetNetwork },
                { "configureDevice", ConfigureDevice },
                { "uploadPartialPackets", UploadPartialPackets },
                { "getPartialPackets", GetPartialPackets }
            };
        }

        /// <summary>
        /// The address served, once started.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Listens at http://127.0.0.1:port/.
        /// </summary>
        public void Start(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    if (context.Request.HttpMethod != "POST")
                    {
                        context.Response.StatusCode = 405;
                        context.Response.Close();
                        continue;
                    }
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes(Answer(body));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        /// <summary>
        /// The reply to one request body: a result, or an error object with the request's id (null
        /// when the id cannot be read).
        /// </summary>
        private string Answer(string body)
        {
            JToken id = null;
            var reply = new JObject { ["jsonrpc"] = "2.0" };
            try
            {
                JObject request;
                try
                {
                    request = JToken.Parse(body) as JObject;
                }
                catch (JsonReaderException)
                {
                    throw new RpcError(ParseError, "Parse error");
                }
                if (request == null || (string)request["jsonrpc"] != "2.0" || request["method"]?.Type != JTokenType.String)
                    throw new RpcError(InvalidRequest, "Invalid request");
                id = request["id"];
                Func<JObject, JToken> method;
                if (!_methods.TryGetValue((string)request["method"], out method))
                    throw new RpcError(InvalidMethod, "Method not found: " + request["method"]);
                var parameters = request["params"] as JObject;
                if (parameters == null)
                    throw new RpcError(InvalidParams, "params must be an object");
                if (Param<string>(parameters, "apiToken") != _token)
                    throw new RpcError(Authentication, "Invalid apiToken");
                lock (_lock)
                    reply["result"] = method(parameters);
            }
            catch (Exception e)
            {
                var error = e as RpcError ?? new RpcError(InternalError, e.Message);
                reply["error"] = new JObject { ["code"] = error.Code, ["message"] = error.Message };
            }
            reply["id"] = id;
            return reply.ToString(Formatting.None);
        }

        /// <summary>
        /// A parameter as T; a missing or null one is default(T) when optional.
        /// </summary>
        private static T Param<T>(JObject parameters, string name, bool optional = false)
        {
            var token = parameters[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                if (optional) return default(T);
                throw new RpcError(InvalidParams, "Missing param " + name);
            }
            try
            {
                return token.ToObject<T>();
            }
            catch (Exception)
            {
                throw new RpcError(InvalidParams, "Invalid param " + name);
            }
        }

        private JObject Device(string serialId)
        {
            var device = _devices.FirstOrDefault(d => (string)d["serialId"] == serialId);
            if (device == null)
                throw new RpcError(InvalidIdentifier, "Unknown serialId " + serialId);
            return device;
        }

        private IEnumerable<JObject> Network(JObject device)
        {
            return _devices.Where(d => (string)d["supervisorId"] == (string)device["serialId"]);
        }

        private static JObject Pick(JObject device, IEnumerable<string> names)
        {
            return new JObject(names.Select(n => new JProperty(n, device[n])));
        }

        private JToken GetDevice(JObject parameters)
        {
            var device = Device(Param<string>(parameters, "serialId"));
            var propertyNames = PropertyNames.Concat(new[] { "supervisorId" }).ToList();
            return new JObject
            {
                ["serialId"] = device["serialId"],
                ["configuration"] = device["settings"],
                ["properties"] = Pick(device, propertyNames),
                ["network"] = new JArray(Network(device).Select(d =>
                    new JObject { ["serialId"] = d["serialId"], ["properties"] = Pick(d, propertyNames) }))
            };
        }

        private JToken GetNetwork(JObject parameters)
        {
            var device = Device(Param<string>(parameters, "serialId"));
            return new JObject
            {
                ["settings"] = device["settings"],
                ["network"] = new JArray(Network(device).Select(d => Pick(d, new[] { "serialId" }.Concat(PropertyNames))))
            };
        }

        private JToken ConfigureDevice(JObject parameters)
        {
            var device = Device(Param<string>(parameters, "serialId"));
            var values = SettingNames.ToDictionary(n => n, n => Param<int?>(parameters, n, true));
            var settings = (JObject)device["settings"];
            foreach (var value in values.Where(v => v.Value != null))
                settings[value.Key] = value.Value.Value;
            return new JObject { ["settings"] = settings };
        }

        private JToken UploadPartialPackets(JObject parameters)
        {
            var packets = Param<List<string>>(parameters, "partialPackets").Select(Decode).ToList();
            _packets.AddRange(packets);
            return new JObject { ["processed"] = packets.Count };
        }

        /// <summary>
        /// A 32-byte data array: index, code, then (for codes outside 208 to 216, after a 2-byte
        /// version) the serial (low word first, each word big-endian) and the sample time (minute,
        /// second, day, hour, year - 2000, month), taken as UTC.
        /// </summary>
        private static Packet Decode(string value)
        {
            byte[] b;
            try
            {
                b = Convert.FromBase64String(value ?? "");
            }
            catch (FormatException)
            {
                b = null;
            }
            if (b == null || b.Length != 32)
                throw new RpcError(InvalidFormat, "A partial packet is 32 bytes in Base64");
            var at = b[1] >= 208 && b[1] <= 216 ? 2 : 4;
            var serial = (uint)(b[at] << 8 | b[at + 1] | b[at + 2] << 24 | b[at + 3] << 16);
            try
            {
                var time = new DateTime(b[at + 8] + 2000, b[at + 9], b[at + 6], b[at + 7], b[at + 4], b[at + 5], DateTimeKind.Utc);
                return new Packet { Address = serial.ToString(), Time = time, Value = value };
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new RpcError(InvalidFormat, "A partial packet with no valid sample time");
            }
        }

        private JToken GetPartialPackets(JObject parameters)
        {
            var address = Param<string>(parameters, "address");
            var startDate = Param<string>(parameters, "startDate", true);
            var format = Param<int>(parameters, "format");
            var page = Param<int>(parameters, "page");
            var pageSize = Param<int>(parameters, "pageSize");
            var start = DateTime.MinValue;
            if (startDate != null && !DateTime.TryParse(startDate, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out start))
                throw new RpcError(InvalidParams, "Invalid param startDate");
            if (page < 1 || pageSize < 1)
                throw new RpcError(InvalidParams, "page and pageSize start at 1");
            if (format != 2)
                throw new RpcError(InvalidFormat, "Only format 2 (Base64) is served");
            if (_packets.All(p => p.Address != address) && _devices.All(d => (string)d["serialId"] != address))
                throw new RpcError(InvalidIdentifier, "Unknown address " + address);
            var found = _packets.Where(p => p.Address == address && p.Time >= start).OrderBy(p => p.Time).ToList();
            return new JObject
            {
                ["page"] = page,
                ["pageSize"] = pageSize,
                ["format"] = format,
                ["totalPages"] = (found.Count + pageSize - 1) / pageSize,
                ["address"] = address,
                ["partialPackets"] = new JArray(found.Skip((page - 1) * pageSize).Take(pageSize)
                    .Select(p => new JObject { ["timestamp"] = p.Time, ["value"] = p.Value }))
            };
        }
    }
}
