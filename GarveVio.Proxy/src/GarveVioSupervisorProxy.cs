/*
 * Reads a supervisor node's view of its wireless network over Modbus: the node count, each node's
 * record, the operating mode and the radio and deploy settings, using the register tables and
 * helpers of NodeProxyBase. GetNetworkStatus takes SyncLock, rebuilds GetNodeList by reading each
 * node record in turn through ReadDeviceInfo, then appends an entry for the supervisor itself
 * built from CurrentData. Setters that change stored settings wrap their writes in
 * WriteProtectedMemory, so the Page key is set only while the write runs. GetAllNodeInfos reads
 * the same records without removing duplicates and, when none can be read, falls back to parsing
 * logged data arrays. NetworkDutyCycle carries on and off times in seconds between the properties
 * and their callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Agent.Core.Misc;
using GarveVio.Proxy.Messages;
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;
using Modbus;
using Newtonsoft.Json;
using ProtocolHelper.Serial;
using ProtocolHelper.TCP;

namespace GarveVio.Proxy
{
    public class GarveVioSupervisorProxy : NodeProxyBase, IGarveVioSupervisorProxy
    {
        /// <summary>
        /// Bounds in seconds that both duty cycle setters enforce; on time is stored in thousandths
        /// of a second, so 15 s is stored as 15000.
        /// </summary>
        public const double MaxRadioOnTime = 15.0;
        public const double MinRadioOnTime = 0.5;
        public const double MaxRadioOffTime = 655.35; // hundredths of a second in a 16-bit register
        public const double MinRadioOffTime = 1.0;

        /// <summary>
        /// Filled by RefreshDeviceList and also returned by GetNetworkStatus as the same instance,
        /// so the supervisor entry appended there stays in this list until the next refresh clears
        /// it.
        /// </summary>
        public List<NodeStatus> GetNodeList { get; } = new List<NodeStatus>();

        public GarveVioSupervisorProxy(string address) :base(address)
        {
        }

        public GarveVioSupervisorProxy(string address, uint serialNumber) : base(address, serialNumber)
        {

        }

        public GarveVioSupervisorProxy(WirelessNetworkTransport transport)
            : base(transport)
        {
            try
            {
                // Reading GlobalData here creates the GlobalInfo table at construction; any
                // exception from that read is ignored and construction still succeeds.
                _ = GlobalData.SerialNumber;
            }
            catch (Exception)
            {
            }

        }

        private NetInfo _netInfo;

        /// <summary>
        /// Created on first use and cached; it reaches the device through GetCurrentTransport
        /// rather than holding a transport of its own.
        /// </summary>
        public GarveVio.Proxy.StorageClasses.NetInfo NetData => _netInfo ?? (_netInfo = new NetInfo(GetCurrentTransport, ModbusAddress));

        /// <summary>
        /// The stored node count cast to short; RefreshDeviceList and GetAllNodeInfos use it as
        /// their loop bound and evaluate it on every loop check.
        /// </summary>
        public short NumberOfDevices => (short) NetData.NodeCount;

        /// <summary>
        /// Rebuilds GetNodeList from the per-node records. When the count is zero the list is left
        /// empty.
        /// </summary>
        private void RefreshDeviceList()
        {
            NodeInfoLocation info = new NodeInfoLocation(0);
            GetNodeList.Clear();
            if (NumberOfDevices == 0)
                return;

            // Each pass moves the same location object forward, and ReadDeviceInfo copies the
            // index it needs.
            for (info.Index = 0; info.Index < NumberOfDevices; info.Index++)
            {
                NodeStatus item = ReadDeviceInfo(info);
                if (item != null)
                {
                    GetNodeList.Add(item);
                    // Progress is reported only for records that were read and kept, as index over
                    // count: with 4 devices it reports 0, 0.25, 0.5 and 0.75, and never 1.
                    ProgressFunc?.Invoke((double)info.Index / NumberOfDevices);
                }

            }
        }

        /// <summary>
        /// Reads one node record at the register address derived from location. Returns null for an
        /// invalid response, for a serial number already in GetNodeList, or when an exception
        /// occurs, which is written to the console instead of being thrown.
        /// </summary>
        private NodeStatus ReadDeviceInfo(NodeInfoLocation location)
        {
            NodeInfoQuery query = new NodeInfoQuery(ModbusAddress, location.RegisterAddress);
            NodeInfoResponse response = new NodeInfoResponse(new NodeInfo());
            NodeStatus node = null;
            try
            {
            this.Transport.SendAndReceive(query, response);

            if (!response.IsValid())
            {
                    Console.WriteLine( "bad response");
                    return null;
            }

            // A record whose serial number is already listed is skipped, so a node seen twice
            // appears once.
            if (  GetNodeList.All(status => status.SerialNumber != response.NodeInformation.SerialNumber) )
                {
                    // NodeID is set to the serial number. InfoLocation gets a new object because
                    // the caller keeps incrementing the Index of the location it passed in.
                    node = new NodeStatus
                    {
                        NodeID = response.NodeInformation.SerialNumber,
                        SerialNumber = response.NodeInformation.SerialNumber,
                        SignalStrength = (byte)response.NodeInformation.SignalStrength,
                        BatteryVoltage = response.NodeInformation.BatteryVolts,
                        Temperature = response.NodeInformation.NodeTemp,
                        InfoLocation = new NodeInfoLocation(location.Index),
                        CollectionTime = response.NodeInformation.Time,
                        ConfigInfo = ConfigInfo.ConfigInfoFactory(response.NodeInformation.Version, response.NodeInformation.Configuration)
                };
            }
        }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        return node;
        }

        public OperationalMode Mode
        {
            get {
                const ushort address = 0x2032;
                // Register 0x2032 holds 0 for Deploy and 1 for Normal; any other value reads as
                // Unknown.
                short mode = Transport.ReadSingleRegister(ModbusAddress, address, 1, 300);

                switch (mode)
                {
                    case 0:
                        return OperationalMode.Deploy;
                    case 0x1:
                        return OperationalMode.Normal;
                    default:
                        return OperationalMode.Unknown;
                }
            }
            set
            {
                // Setting sends the matching command code through GlobalData rather than writing
                // the mode register; Unknown or any other value throws ArgumentException.
                switch (value)
                {
                    case OperationalMode.Normal:
                        GlobalData.SendCommand(NormalModeCode);
                        break;
                    case OperationalMode.Deploy:
                        GlobalData.SendCommand(DeployModeCode);
                        break;
                    case OperationalMode.Unknown:
                    default:
                        throw new ArgumentException("Unknown mode");
                }
            }
        }

        public NetworkDutyCycle RadioDutyCycleNormal
        {
            get
            {
                // Stored on time is in thousandths and off time in hundredths of a second, so
                // stored values 2000 and 6000 read back as 2 s on and 60 s off.
                return new NetworkDutyCycle( MetaData.NormalOnTime/1000.0,
                    MetaData.NormalOffTime/100.0);
            }
            set
            {
                // Out-of-range values are ignored: the setter returns without writing anything or
                // throwing.
                if (value.OnTimeSeconds > MaxRadioOnTime || value.OnTimeSeconds < MinRadioOnTime)
                    return;

                if (value.OffTimeSeconds > MaxRadioOffTime || value.OffTimeSeconds < MinRadioOffTime)
                    return;

                WriteProtectedMemory(() =>
                {
                    // The casts truncate anything below the stored unit: 2.5005 s on is stored as
                    // 2500, and 60 s off as 6000.
                    MetaData.NormalOnTime = (ushort)(value.OnTimeSeconds * 1000);
                    MetaData.NormalOffTime = (ushort)(value.OffTimeSeconds * 100);
                });
            }
        }

        public NetworkDutyCycle RadioDutyCycleDeploy
        {
            get
            {
                return new NetworkDutyCycle(MetaData.DeployOnTime / 1000.0,
                    MetaData.DeployOffTime / 100.0);
            }
            set
            {
                // Same bounds and units as RadioDutyCycleNormal, written to the deploy fields.
                if (value.OnTimeSeconds > MaxRadioOnTime || value.OnTimeSeconds < MinRadioOnTime)
                    return;

                if (value.OffTimeSeconds > MaxRadioOffTime || value.OffTimeSeconds < MinRadioOffTime)
                    return;

                WriteProtectedMemory(() =>
                {
                    MetaData.DeployOnTime = (ushort)(value.OnTimeSeconds * 1000);
                    MetaData.DeployOffTime = (ushort)(value.OffTimeSeconds * 100);
                });
            }
        }
        

        public ushort GetChannelNumber()
        {
            return GlobalData.Channel;
        }

        public  ushort DeployPeriodMinutes
        {
            get
            {
                // Stored in seconds; integer division drops the remainder, so 330 s reads as 5
                // minutes.
                return
                    (ushort)(MetaData.DeployPeriodSeconds/60);
            }
            set
            {
                // Accepts 5 to 720 minutes inclusive and throws for anything else.
                if (value < MinDeployPeriod || value > MaxDeployPeriod)
                {
                    throw new ArgumentOutOfRangeException("value",
                        $"Deployment period must be >= {MinDeployPeriod}"+$" and <= {MaxDeployPeriod} minutes");
                }

                WriteProtectedMemory(() =>
                {
                    // Writes the period in seconds to the DeployTimeout register and to the
                    // MetaData field inside one protected window: 10 minutes is written as 600.
                    Transport.WriteSingleRegister(ModbusAddress, (ushort)MetaRegister.DeployTimeout, (short) (value*60), 3, 200);
                    MetaData.DeployPeriodSeconds = (ushort) (value * 60);
                });
            }
        }



        #region NetworkStatus

        public List<NodeStatus> GetNetworkStatus(Action<double> progress)
        {
            // The callback is installed under SyncLock for the duration of the refresh and cleared
            // afterwards.
            lock (SyncLock)
                ProgressFunc = progress;

            List<NodeStatus> results = GetNetworkStatus();
            lock (SyncLock)
                ProgressFunc = null;
            return results;
        }


        public List<NodeStatus> GetNetworkStatus()
        {
            // Holding SyncLock stops two refreshes from clearing and filling GetNodeList at the
            // same time.
            lock (SyncLock)
            {
                RefreshDeviceList();
                List<NodeStatus> results = GetNodeList;
                // CurrentData is read once and then cached by the base class, so the supervisor's
                // battery, temperature and signal values come from that first read.
                CommonData data = CurrentData;

                uint id = GlobalData.SerialNumber;

                NodeStatus ns = new NodeStatus
                {
                    SerialNumber = id,
                    IsNetworkSupervisor = true,
                    NodeID = id,
                    BatteryVoltage = data.BatteryVoltage,
                    Temperature = data.NodeTemp,
                    SignalStrength = (byte) data.SignalStrength,
                };
                // The supervisor is added last, after the node records, to the list that
                // GetNodeList exposes.
                results.Add(ns);
                return results;
            }
        }
        #endregion

        /// <summary>
        /// Reads one node record without removing duplicates or catching exceptions. A valid
        /// response also prints its radio address and serial number to the console; an invalid one
        /// gives null.
        /// </summary>
        private NodeInfo ReadNodeInfo(NodeInfoLocation location)
        {
            NodeInfoQuery query = new NodeInfoQuery(ModbusAddress, location.RegisterAddress);
            NodeInfoResponse response = new NodeInfoResponse(new NodeInfo());

            Transport.SendAndReceive(query, response);
            if (response.IsValid())
            {
                Console.WriteLine($"0x{response.NodeInformation.RadioAddress:X8}={response.NodeInformation.SerialNumber}");
            }
            return !response.IsValid() ? null : response.NodeInformation;
        }

        /// <summary>
        /// Collects node records in index order and stops at the first invalid one, so a bad record
        /// at index 2 leaves only indices 0 and 1.
        /// </summary>
        public List<NodeInfo> GetAllNodeInfos()
        {
            NodeInfoLocation info = new NodeInfoLocation(0);
            List<NodeInfo> result = new List<NodeInfo>();
            for (info.Index = 0; info.Index < NumberOfDevices; info.Index++)
            {
                NodeInfo data = ReadNodeInfo(info);
                if (data == null)
                {
                    break;
                }
                result.Add(data);
            }

            if (result.Count == 0)
            {
                // When no record could be read, this counts the data arrays from array 0 to the
                // write pointer and searches them from the newest down for one that parses as
                // partial data.
                uint arraysLeft = ArrayCountByNumber(0);

                NodeInfo partialData = new NodeInfo();
                int safety = 0;
                // The count is tested before it is decremented, so with 5 arrays the reads go to
                // arrays 4, 3, 2, 1 and 0. The safety counter caps the attempts at 20, so with 30
                // arrays only arrays 29 down to 10 are tried.
                while (arraysLeft-- > 0 && safety++ < 20)
                {
                    var partials = GetPartialRawDatas(1, arraysLeft);
                    try
                    {
                        // An empty result or a failed unpack moves on to the next older array; the
                        // first success is added and ends the search, so this path adds at most
                        // one entry.
                        partialData.UnPackWithPartialData(partials[0]);
                    }
                    catch
                    {
                        continue;
                    }
                    result.Add(partialData);
                    break;
                }
            }

            return result;
        }
    }




    /// <summary>
    /// On and off times in seconds, with no range checks of their own; the supervisor's setters
    /// enforce the bounds.
    /// </summary>
    public class NetworkDutyCycle
    {
        public double OnTimeSeconds { get; set; } = GarveVioSupervisorProxy.MinRadioOnTime;
        /// <summary>
        /// The default off time is 15 * 12 - 0.5 = 179.5 s, which with the 0.5 s default on time
        /// gives a 180 s period.
        /// </summary>
        public double OffTimeSeconds { get; set; } = GarveVioSupervisorProxy.MaxRadioOnTime*12-GarveVioSupervisorProxy.MinRadioOnTime;

        public NetworkDutyCycle()
        {
        }

        public NetworkDutyCycle(double onTime, double offTime)
        {
            OnTimeSeconds = onTime;
            OffTimeSeconds = offTime;
        }

        public double DutyCycleAsAPercent()
        {
            // On time over the full period, times 100: 1 s on and 9 s off gives 10 %. The defaults
            // give about 0.28 %, and zero for both gives NaN.
            return (OnTimeSeconds / (OffTimeSeconds+OnTimeSeconds) * 100.0);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("NetworkDutyCycle\n");
            sb.AppendLine($"On  Time :{OnTimeSeconds:F2} s");
            sb.AppendLine($"Off Time :{OffTimeSeconds:F2} s");
            sb.AppendLine($"Duty     :{DutyCycleAsAPercent():F2} %");
            return sb.ToString();
        }
    }
}
