/*
 * Plain data holder for one node's status as the supervisor proxy reports it; ConfigInfo is left
 * out of JSON written with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using GarveVio.Proxy.StorageClasses;

namespace GarveVio.Proxy
{
    public class NodeStatus
    {
        public byte SignalStrength { get; set; }

        public uint SerialNumber { get; set; }
        /// <summary>
        /// True only on the supervisor's own entry appended by GetNetworkStatus.
        /// </summary>
        public bool IsNetworkSupervisor { get; set; }
        public double BatteryVoltage { get; set; }
        public UInt64 NodeID { get; set; }
        public int ScanRateMinutes { get; set; }
        public int DeploymentPeriodMinutes { get; set; }
        public byte SensorType { get; set; }
        public double Temperature { get; set; }
        public DateTime CollectionTime { get; set; }
        public NodeInfoLocation InfoLocation { get; set; }
        [JsonIgnore]
        public ConfigInfo ConfigInfo { get; set; }

    }
}
