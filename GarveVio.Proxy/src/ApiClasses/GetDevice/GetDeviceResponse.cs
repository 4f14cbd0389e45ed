/*
 * Models the JSON-RPC reply to getDevice: result holds the device's serial, configuration and
 * properties, plus a network list whose entries each have their own serial and Properties.
 */
using GarveVio.Proxy.ApiClasses;
using System.Collections.Generic;

namespace GarveVio.Proxy.ApiClasses.GetDevice
{
    public class Configuration
    {
        public int deploymentPeriod { get; set; }
        public int readInterval { get; set; }
        public int utcOffset { get; set; }
    }

    public class Properties
    {
        public int dataType { get; set; }
        public string dataTypeDescription { get; set; }
        public int nodeType { get; set; }
        public string nodeTypeDescription { get; set; }
        /// <summary>
        /// supervisorId is a string here, while the getDevices filter in GetDevicesQuery takes it
        /// as an int?.
        /// </summary>
        public string supervisorId { get; set; }

    }

    public class Network
    {
        public string serialId { get; set; }
        public Properties properties { get; set; }
    }

    public class Result
    {
        public string serialId { get; set; }
        public Configuration configuration { get; set; }
        public Properties properties { get; set; }
        /// <summary>
        /// Network reuses Properties, so each listed node carries the same type fields as the
        /// device itself.
        /// </summary>
        public List<Network> network { get; set; }
    }

    public class GetDeviceResponse
    {
        public string jsonrpc { get; set; }
        public int id { get; set; }
        public Result result { get; set; }
    }
}
