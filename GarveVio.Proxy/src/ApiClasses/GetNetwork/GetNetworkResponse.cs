/*
 * Models the getNetwork reply: result pairs a Settings block with a flat list of nodes, each
 * giving a serial plus data and node type codes and descriptions.
 */
using GarveVio.Proxy.ApiClasses;
using System.Collections.Generic;

namespace GarveVio.Proxy.ApiClasses.GetNetwork
{
    public class Settings
    {
        /// <summary>
        /// Sets readInterval to 10 and deploymentPeriod to 60. A deserializer that calls this
        /// constructor keeps those values when the reply omits the members, while utcOffset stays
        /// 0.
        /// </summary>
        public Settings ()
        {
            this.readInterval = 10;
            this.deploymentPeriod = 60;
        }
        // store the number of seconds between reads
        public int readInterval { get; set; }
        // store the number of minutes between readings
        public int deploymentPeriod { get; set; }
        // start of day in UTC
        public int utcOffset { get; set; }
    }

    public class Network
    {
        public string serialId { get; set; }
        public int dataType { get; set; }
        public string dataTypeDescription { get; set; }
        public int nodeType { get; set; }
        public string nodeTypeDescription { get; set; }
    }

    public class Result
    {
        public Settings settings { get; set; }
        public List<Network> network { get; set; }
    }

    public class GetNetworkResponse
    {
        public string jsonrpc { get; set; }
        public int id { get; set; }
        public Result result { get; set; }
    }
}
